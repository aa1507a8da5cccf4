using System;

namespace BrilaLix.Common
{
    public static class EngineUtils
    {
        /// <summary>
        /// True when the engine runs without hardware virtualization ("Engine" = "raw" in the
        /// product's key), which limits an instance to one core and 3 GB.
        /// </summary>
        public static bool IsEngineRaw()
        {
            return string.Equals(RegistryManager.GetValue(RegistryManager.Instance.BaseKeyPath, "Engine", string.Empty) as string, "raw", StringComparison.OrdinalIgnoreCase);
        }
    }
}
