using System;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace BackupBundle
{
    /// <summary>BackupBundle join|split BACKUP BACKUP2: prints JoinFile's result or SplitFile's capability file.</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            CapabilityInfoManager capability = CapabilityInfoManager.Instance;
            capability.Load();
            Console.WriteLine(args[0] == "join" ? capability.JoinFile(args[1], args[2]).ToString() : capability.SplitFile(args[1], args[2]));
        }
    }
}
