// Stand-in for the maker's module tracking SDK (ModuleManager): records and prints the modules entered.
using System.Collections.Generic;
using UnityEngine;

public partial class ModuleManager
{
    static ModuleManager s_instance;

    public static ModuleManager Instance { get { if (s_instance == null) s_instance = new ModuleManager(); return s_instance; } }

    static ModuleManager()
    {
        Host.Resetting += () => s_instance = null;
    }

    /// <summary>The names of the modules entered, in order.</summary>
    public List<string> events = new List<string>();

    public void EnterModule(string moduleName, bool flag = true)
    {
        events.Add(moduleName);
        Debug.Log("[Module] EnterModule " + moduleName + " " + flag);
    }
}
