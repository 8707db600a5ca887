/*
 * Narrows package lists from the cloud to what can be offered for install. FilterUpdatable matches
 * cloud packages against installed ones by name and model, marks each kept package as new, newer
 * or already installed, and drops the rest. FilterModuleUpdates keeps only module updates.
 * FilterModelOs keeps packages for the given models and then removes the foundation OS package
 * when the device cannot take it. Results are new lists, but Package objects are edited in place:
 * flags, metadata and one installed model name.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.Services;
using LANLADOR.Foundation.Common;
using System.Text.RegularExpressions;

namespace LANLADOR.AppShell.Services
{
    public class InstallerPackageFilter
    {
        private IAppLauncherService _appLauncher;
        private IConfigurationService _config;

        public InstallerPackageFilter (IAppLauncherService appLauncher, IConfigurationService config)
        {
            _appLauncher = appLauncher;
            _config = config;
        }

        /// <summary>
        /// Packages without a name or model are dropped even when their metadata marks them as
        /// module updates.
        /// </summary>
        public List<Package> FilterModuleUpdates(List<Package> cloudPackages)
        {
            var packages = new List<Package>();
            foreach (var package in cloudPackages)
            {
                //Must have name, type, and  metadata must be a module update
                if (package.Name != null && package.Model != null
                    && isModuleUpdate(package))
                {
                    packages.Add(package);
                }
            }
            return packages;
        }

        public List<Package> FilterUpdatable(List<Package> installedPackages, List<Package> cloudPackages)
        {
            var packages = new List<Package>();

            // Installed entries need a non-null Name and Model, since they are searched and
            // trimmed without checks. The first installed package whose name contains
            // foundation.os gets "os" appended to its Model; this edits the caller's object, and
            // the name-and-model lookup below compares against the extended model.
            var os = installedPackages.Find(x => x.Name.Contains("foundation.os"));
            if (os != null)
            {
                os.Model += "os";
            }

            foreach (var package in cloudPackages)
            {
                //Must have name and type
                if (package.Name != null && package.Model != null)
                {
                    var model = package.Model;

                    if (model.EndsWith("os", StringComparison.OrdinalIgnoreCase))
                    {
                        // Rogue1 and rogue2 OS packages get priority 0 when none is set, so
                        // GetPrioritizedPackages in InstallerPackageGenerator, which keeps the
                        // lowest value, ranks them first unless some package has a negative
                        // priority.
                        if (model.StartsWith("rogue1", StringComparison.OrdinalIgnoreCase) 
                            || model.StartsWith("rogue2", StringComparison.OrdinalIgnoreCase))
                        {
                            if (package.MetaData == null)
                            {
                                package.MetaData = new InstallerMetadata();
                                package.MetaData.priority = 0;
                            }
                            else if (package.MetaData.priority == null)
                            {
                                package.MetaData.priority = 0;
                            }
                        }
                    }
                    //check installed package with the same name
                    Package installedPackage = null;

                    //apps are a special case
                    if (package.Model == "aflapps")
                    {
                        // App packages match on trimmed, case-insensitive name alone; every other
                        // package must match both name and model.
                        installedPackage = installedPackages.Find(x => x.Name.Trim().ToLower() == package.Name.Trim().ToLower());
                    }
                    else
                    {
                        installedPackage = installedPackages.Find(x => x.Name.Trim().ToLower() == package.Name.Trim().ToLower() && x.Model.Trim().ToLower() == package.Model.Trim().ToLower());
                    }

                    var meta = package.MetaData;
                    if (meta != null)
                    {
                        //leverage the model regex if the installedPackage is not found
                        if (!string.IsNullOrEmpty(meta.modelRegex) && installedPackage == null)
                        {
                            // Fallback when nothing matched exactly: same name plus an installed
                            // model that matches the metadata regex, with the pattern lowered
                            // along with the model.
                            installedPackage = installedPackages.Find(x => x.Name.Trim().ToLower() == package.Name.Trim().ToLower()
                                && Regex.IsMatch(x.Model.Trim().ToLower(), meta.modelRegex.ToLower()));
                        }

                        // Update-only and module-update packages are offered only when something
                        // installed matches them; a package named main passes even without a
                        // match.
                        if ((meta.updateOnly || meta.isModuleUpdate) && (package.Name != "main" && installedPackage == null))
                        {
                            continue;
                        }
                    }
                    
                    // No installed match marks the package new; when IsNewer holds against the
                    // installed one it is an update; an app that is not newer but the launcher can
                    // start is kept as installed. Any other package is left out.
                    if (installedPackage == null)
                    { 
                        package.New = true;
                        package.Installed = false;
                        packages.Add(package);
                    }
                    else if (package.IsNewer(installedPackage))
                    { 
                        package.New = false;
                        package.Installed = false;
                        packages.Add(package);
                    } 
                    else if (isApp(package) && _appLauncher.CanLaunch(package.Name))
                    {
                        package.New = false;
                        package.Installed = true;
                        packages.Add(package);
                    }

                }
            }       

            return packages;
        }

        public List<Package> FilterModelOs(List<Package> packages, List<string> models, bool osUpdateCompatible)
        {
            var modelPackages = FilterPackagesByModel(packages, models);
            var osPackages = FilterPackagesByOS(modelPackages, osUpdateCompatible);

            return osPackages;
        }

        private List<Package> FilterPackagesByModel(List<Package> packages, List<string> models)
        {
            // Entries in models are compared with the trimmed, lower-cased package model, so they
            // must be lower case to match; module updates pass whatever their model.
            return packages.FindAll(x => models.Contains(x.Model.Trim().ToLower()) || isModuleUpdate(x));
        }

        private List<Package> FilterPackagesByOS(List<Package> packages, bool osUpdateCompatible)
        {
            //we can install os updates on foundation
            if (_config.IsFoundation)
            {
                return packages;
            }

            var os = packages.Find(x => x.Name.Contains("foundation.os"));
            if (os == null)
            {
                //not an os update so don't worry about filtering
                return packages;
            }

            // The first package whose name contains foundation.os is removed from the list passed
            // in, which from FilterModelOs is the fresh list built by FindAll.
            if (!osUpdateCompatible)
            {
                packages.Remove(os);
                return packages;
            }

            // A reference package with version 73.0 is compared against the OS package; when
            // IsNewer reports the reference as newer, the OS package is removed too.
            var oldFos = new Package();
            oldFos.Version = "73.0";

            if (oldFos.IsNewer(os))
            {
                //Too old for OS update, filter it out
                packages.Remove(os);
            }
                      
            return packages;
        }

        private bool isModuleUpdate(Package p)
        {
            var meta = p.MetaData;
            return (meta != null && p.MetaData.isModuleUpdate);
        }

        private bool isApp(Package p)
        {
            
            // Exact, case-sensitive comparison, unlike the lowered matches in FilterUpdatable.
            return p.Model.Equals("aflapps");    
        }

    }
}
