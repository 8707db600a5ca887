/*
 * Named sets of model strings: the application, carrier and ONEUBASE presets, plus Create for any
 * other list. The constructor is private, so instances come only from these, and the array given
 * is kept as passed.
 */
using System;
namespace LANLADOR.AppShell.Services
{
    public class InstallerType
    {
        public static InstallerType APPLICATION = new InstallerType(new string[]{"aflapps"});
        public static InstallerType CARRIER = new InstallerType(new string[]{"rogue1", "rogue1os"});
        public static InstallerType ONEUBASE = new InstallerType(new string[]{"rogue2", "rogue2os"});
        public string[] Models { get;  private set;}

        public static InstallerType Create(String[] supportedModels)
        {
            return new InstallerType(supportedModels);
        }

        private InstallerType(string[] supportedModels)
        {
            Models = supportedModels;
        }
    }
}
