using System;

// Token: 0x02000058 RID: 88
[Serializable]
public struct ModuleFleetPreset
{
    public int protoId;

    public ModuleFighterFormDesc[] fighters;

    // Token: 0x0600051D RID: 1309 RVA: 0x000043B6 File Offset: 0x000025B6
    public static ModuleFleetPreset Create(int protoId)
    {
        // Always returns an empty preset: protoId 0 and fighters null.
        return default(ModuleFleetPreset);
    }

    // Token: 0x0600051E RID: 1310 RVA: 0x000043B6 File Offset: 0x000025B6
    public static ModuleFleetPreset Create(ModuleFleet ModuleFleet)
    {
        return default(ModuleFleetPreset);
    }
}
