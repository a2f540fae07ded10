/*
 * Grants modify rights to authenticated users on three folders under the shared application-data
 * directory when installation commits, then deletes the installer state file from the install
 * directory's bin folder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallerCustomBehavior
{
    [RunInstaller(true)]
    public class PermissionManager : Installer
    {
        private static readonly string propFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ebid\CoreRelay\";

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            // This runs after the base commit. Each folder must already exist, because reading its
            // access control fails otherwise.
            AddPermission(propFolder + "cache", "Authenticated Users");
            AddPermission(propFolder + "prop", "Authenticated Users");
            AddPermission(propFolder + "wrapper", "Authenticated Users");

            string currentDirectory = Context.Parameters["dir"];
            // Drops the last character, so a dir of C:\App\\ becomes C:\App\ and the file deleted
            // is C:\App\bin\InstallerCustomBehavior.InstallState. A missing or empty dir throws
            // here.
            currentDirectory = currentDirectory.Substring(0, currentDirectory.Length - 1);
            File.Delete(currentDirectory + @"bin\InstallerCustomBehavior.InstallState");
        }

        private void AddPermission(string path, string permission)
        {
            FileSystemAccessRule fileSystemAccessRule = new FileSystemAccessRule(
                new NTAccount(permission),
                FileSystemRights.Modify,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);

            DirectorySecurity directorySecurity = Directory.GetAccessControl(path);
            // SetAccessRule replaces any existing allow rule for this account rather than adding
            // another. The inherit flags extend the rule to files and subfolders.
            directorySecurity.SetAccessRule(fileSystemAccessRule);
            Directory.SetAccessControl(path, directorySecurity);
        }
    }
}
