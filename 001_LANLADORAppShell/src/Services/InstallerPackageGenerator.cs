/*
 * Turns filtered Package lists into the InstallerPackage entries the installer works with.
 * GenerateInstallerPackages first keeps only the packages sharing the lowest metadata priority,
 * then routes each by model and name: apps and rogue1 or rogue2 OS packages become single entries,
 * other packages are grouped into one bundle per model through a map, and a package named main
 * supplies that bundle's name, description and icon. Bundles join the result after all single
 * entries, and only if they hold packages. GenerateDeveloperPakcages skips prioritizing and
 * bundling and gives each package its own entry. Each routed package gets ParentPackage set to the
 * entry holding it, except OS packages dropped as incompatible.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services
{
    public class InstallerPackageGenerator
    {
        public List<InstallerPackage> GenerateInstallerPackages(List<Package> packages, bool osUpdateCompatible)
        {

            var ips = new List<InstallerPackage>();
            //temporoary map to hold all of our bundle packages
            var mpm = new Dictionary<string, InstallerPackage>();

            var prioritizedPackages = GetPrioritizedPackages(packages);
            
            foreach(var p in prioritizedPackages)
            {
                var model = p.Model;
                // Checks run in this order, so an aflapps package named main is treated as an app,
                // and main is handled before the OS model test.
                if (p.Model.Equals("aflapps"))
                {
                    AddPackage(p, PackageType.APP, ips, mpm, osUpdateCompatible);
                }
                else if(p.Name.Equals("main"))
                {
                    AddMain(p, ips, mpm);
                }
                else if(model.EndsWith("os", StringComparison.OrdinalIgnoreCase))
                {
                    if(model.StartsWith("rogue1", StringComparison.OrdinalIgnoreCase) ||
                        model.StartsWith("rogue2", StringComparison.OrdinalIgnoreCase))
                    {
                        AddPackage(p, PackageType.OS, ips, mpm, osUpdateCompatible);
                    }
                    else
                    {
                        AddPackage(p, PackageType.BUNDLE, ips, mpm, osUpdateCompatible);    
                    }
                }
                else
                {
                    AddPackage(p, PackageType.BUNDLE, ips, mpm, osUpdateCompatible);
                }
            }


            // Bundles are appended after the loop because their contents grow across iterations; a
            // model seen only through main has an empty bundle and is left out.
            AddBundlesToList(ips, mpm);
            return ips;
        }

        public List<InstallerPackage> GenerateDeveloperPakcages(List<Package> packages, bool osUpdateCompatible)
        {
            var ips = new List<InstallerPackage>();

            // No priority selection here, and main is skipped entirely. Passing a null map works
            // only because the BUNDLE case, the sole reader of the map, is never chosen in this
            // loop.
            foreach (var p in packages)
            {
                var model = p.Model;
                if (p.Model.Equals("aflapps"))
                {
                    AddPackage(p, PackageType.APP, ips, null, osUpdateCompatible);
                }
                else if (!p.Name.Equals("main"))
                {
                    if (model.EndsWith("os", StringComparison.OrdinalIgnoreCase))
                    {
                        if (model.StartsWith("rogue1", StringComparison.OrdinalIgnoreCase) ||
                            model.StartsWith("rogue2", StringComparison.OrdinalIgnoreCase))
                        {
                            AddPackage(p, PackageType.OS, ips, null, osUpdateCompatible);
                        }
                        else
                        {
                            AddPackage(p, PackageType.DEVELOPER, ips, null, osUpdateCompatible);
                        }
                    }
                    else
                    {
                        AddPackage(p, PackageType.DEVELOPER, ips, null, osUpdateCompatible);
                    }
                }
            }
            return ips;
        }

        private void AddMain(Package p , List<InstallerPackage> ips, Dictionary<string, InstallerPackage> mpm)
        {
            InstallerPackage ip;
            var modelName = p.Model;
            // The bundle for this model may already exist from an earlier package or be created
            // here and filled by later ones; main itself is never added to its Packages.
            if (!mpm.ContainsKey(modelName))
            {
                ip = new InstallerPackage
                {
                    New = true,
                    Installed = false,
                    Type = PackageType.BUNDLE,
                    Packages = new List<Package>(),
                };
                mpm[modelName] = ip;
            }
            else
            {
                ip = mpm[modelName];
            }

            // Overwrites the name and display fields that an earlier package of the same model may
            // have set through CreatePackage, and blanks Version.
            ip.Name = p.Name ?? p.Model ?? "";
            ip.Version = "";
            ip.Description = p.Description ?? "";
            ip.IconURL = p.IconURL;
            ip.DisplayName = p.DisplayName ?? p.Name ?? "";
            p.ParentPackage = ip;
        }

        private bool AddPackage(Package p, PackageType t, List<InstallerPackage> ips, Dictionary<string, InstallerPackage> mpm, bool osUpdateCompatible)
        {
            // A new entry is always built, but for BUNDLE it is discarded when the model already
            // has one in the map.
            var ip = CreatePackage(p, t);

            var modelName = p.Model;

            switch (t)
            {
                case PackageType.APP:
                    ips.Add(ip);
                    break;
                case PackageType.OS:
                    // Returns false and leaves the package's ParentPackage unchanged.
                    if (!osUpdateCompatible) { return false; }
                    ips.Add(ip);
                    break;
                case PackageType.DEVELOPER:
                    ips.Add(ip);
                    break;
                case PackageType.BUNDLE:
                    //check to see if bundle already exists;
                    if (mpm.ContainsKey(modelName))
                    {
                        ip = mpm[modelName];
                    }
                    else
                    {
                        mpm[modelName] = ip;
                    }

                    // Keeps a package from appearing twice in one bundle, using the list's
                    // Contains equality.
                    if (!ip.Packages.Contains(p))
                    {
                        ip.Packages.Add(p);    
                    }

                    break;
            }

            // For BUNDLE this points at the shared bundle from the map, not the discarded new
            // entry.
            p.ParentPackage = ip;
            return true;

        }

        private InstallerPackage CreatePackage(Package p, PackageType t)
        {
            switch (t)
            {
                    
                case PackageType.APP:
                    // Apps keep the package's own New and Installed flags, as set by
                    // FilterUpdatable, so a launchable installed app stays marked installed; the
                    // other types are always new and not installed.
                    return new InstallerPackage
                    {
                        
                        Name = p.Name ?? "",
                        Version = p.Version ?? "",
                        Description = p.Description ?? "",
                        Type = t,
                        New = p.New,
                        Installed = p.Installed,
                        IconURL = p.IconURL,
                        DisplayName = p.DisplayName ?? p.Name ?? "",
                        Packages = new List<Package>{p},
                    };
                case PackageType.BUNDLE:
                    // Bundles leave Version empty, while OS and developer entries copy the
                    // package's version.
                    return new InstallerPackage
                    {
                        Name = p.Name ?? p.Model ?? "",
                        Version = "",
                        Description = p.Description ?? "",
                        Type = t,
                        New = true,
                        IconURL = p.IconURL,
                        DisplayName = p.DisplayName ?? p.Name ?? "",
                        Installed = false,
                        Packages = new List<Package>{ p },
                    };
                case PackageType.OS:
                case PackageType.DEVELOPER:
                    return new InstallerPackage
                    {
                        Name = p.Name ?? p.Model ?? "",
                        Version = p.Version ?? "",
                        Description = p.Description ?? "",
                        Type = t,
                        New = true,
                        IconURL = p.IconURL,
                        DisplayName = p.DisplayName ?? p.Name ?? "",
                        Installed = false,
                        Packages = new List<Package>{ p },
                    };
            }

            return null;
        }

        //go through the bundle map and see if there's any bundles to add to the InstallerPackage List
        private void AddBundlesToList(List<InstallerPackage> ips, Dictionary<string, InstallerPackage> mpm)
        {
            foreach(var ip in mpm.Values)
            {
                if(ip.Packages.Count > 0)
                {
                    ips.Add(ip);    
                }
            }
        }

        private List<Package> GetPrioritizedPackages(List<Package> packages)
        {
            // Keeps the packages whose priority equals the lowest value seen, restarting the list
            // whenever a lower one appears. Traced with priorities 2, none, 1, 1: the first sets
            // the lowest to 2 and is kept, the second is skipped, the third lowers it to 1 and
            // restarts the list, the fourth joins, leaving the two priority-1 packages. If no
            // package has a priority, the input list itself is returned.
            int? highestPriority = null;
            var desiredPackages = new List<Package>();

            foreach (var package in packages)
            {
                var meta = package.MetaData;
                if (meta != null)
                {
                    if (meta.priority != null)
                    {
                        if (highestPriority == null)
                        {
                            highestPriority = meta.priority;
                        }

                        if (meta.priority <= highestPriority)
                        {
                            if (meta.priority < highestPriority)
                            {
                                highestPriority = meta.priority;
                                desiredPackages = new List<Package>();
                            }

                            desiredPackages.Add(package);
                        }
                    }
                }
            }

            if(desiredPackages.Count > 0){
                return desiredPackages;
            }
            else 
            {
                return packages;
            }


        }
    }
}
