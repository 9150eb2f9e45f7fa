using UnityEngine;

// Token: 0x02000052 RID: 82
public struct ModuleFighter
{
    // Token: 0x04000449 RID: 1097
    public int itemId;

    // Token: 0x0400044A RID: 1098
    public int craftId;

    // Token: 0x0400044B RID: 1099
    public int count;

    // Token: 0x0400044D RID: 1101
    public ECraftSize size;

    // Token: 0x0400044E RID: 1102
    public int rowInUI;

    // Token: 0x0400044F RID: 1103
    public int colInUI;

    // Token: 0x04000450 RID: 1104
    public ModuleFighterFormDesc formDesc;

    // Token: 0x060004D9 RID: 1241 RVA: 0x002BD34E File Offset: 0x002BB54E
    public void ClearFighterForeignKey()
    {
        // Only the per-craft link and the load are cleared; itemId, size, UI slot and formation
        // stay, so the port keeps its fighter type and layout.
        this.craftId = 0;
        this.count = 0;
    }
}
