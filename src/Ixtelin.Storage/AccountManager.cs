/*
 * Computes, once at construction, the folder LocalApplicationData/Ixtelin/<project>/Accounts,
 * without creating it.
 */
using System;
using System.IO;

namespace Ixtelin.Storage
{
    public class AccountManager
    {
        public string _homeFolderUserAccounts;

        public AccountManager(string projectName)
        {
            _homeFolderUserAccounts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixtelin", projectName, "Accounts");
        }
    }
}
