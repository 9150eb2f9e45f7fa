/*
 * Holds one fleet module's state: the fleet prototype, fleetAstroId and fleetId, and one
 * ModuleFighter per port. Create builds the port array from the prototype prefab's fleetPorts,
 * copying each port's size, UI cell and formation pose. AddFighterToPort, TakeFighterFromPort and
 * SetItemId then fill, empty or relabel ports. ClearFleetForeignKey drops fleetId and each
 * fighter's craft id and count while keeping item ids. Export writes version 1, and Import reads
 * version 0 data too, treating such fleets as enabled.
 */
using System.IO;
using UnityEngine;

// Token: 0x02000057 RID: 87
public struct ModuleFleet
{
    public int fleetAstroId;

    public int fleetId;

    public int protoId;

    public bool inCommand;

    public bool fleetEnabled;

    public ModuleFighter[] fighters;

    // Token: 0x170000D0 RID: 208
    // (get) Token: 0x06000511 RID: 1297 RVA: 0x002BE298 File Offset: 0x002BC498
    public int fighterCount
    {
        get
        {
            int num = 0;
            // Counts occupied ports (count above 0), not the total of the counts. fighters must
            // not be null.
            for (int i = 0; i < this.fighters.Length; i++)
            {
                if (this.fighters[i].count > 0)
                {
                    num++;
                }
            }
            return num;
        }
    }

    // Token: 0x06000512 RID: 1298 RVA: 0x002BE2DC File Offset: 0x002BC4DC
    public static ModuleFleet Create(int protoId)
    {
        // A missing prototype or a prefab with no fleet ports gives a default struct whose
        // fighters array is null.
        FleetProto fleetProto = LDB.fleets.Select(protoId);
        if (fleetProto == null)
        {
            return default(ModuleFleet);
        }
        PrefabDesc prefabDesc = fleetProto.prefabDesc;
        int num = (prefabDesc.fleetPorts != null) ? prefabDesc.fleetPorts.Length : 0;
        if (num <= 0)
        {
            return default(ModuleFleet);
        }
        FleetPortDesc[] fleetPorts = prefabDesc.fleetPorts;
        ModuleFleet result;
        result.fleetAstroId = 0;
        result.fleetId = 0;
        result.protoId = protoId;
        result.inCommand = false;
        result.fleetEnabled = true;
        result.fighters = new ModuleFighter[num];
        // itemId, craftId and count stay 0 from the new array, so every port starts empty.
        for (int i = 0; i < num; i++)
        {
            ref ModuleFighter ptr = ref result.fighters[i];
            FleetPortDesc fleetPortDesc = fleetPorts[i];
            ptr.size = fleetPortDesc.size;
            ptr.rowInUI = fleetPortDesc.rowInUI;
            ptr.colInUI = fleetPortDesc.colInUI;
            ptr.formDesc.formPos = fleetPortDesc.pose.position;
            ptr.formDesc.formRot = fleetPortDesc.pose.rotation;
        }
        return result;
    }

    // Token: 0x06000513 RID: 1299 RVA: 0x000043B6 File Offset: 0x000025B6
    public static ModuleFleet Create(ModuleFleetPreset moduleFleet)
    {
        // Returns a default struct with null fighters and does not read the preset.
        return default(ModuleFleet);
    }

    // Token: 0x06000514 RID: 1300 RVA: 0x002BE3D0 File Offset: 0x002BC5D0
    public void SetItemId(int portIndex, int itemId)
    {
        // A valid index sets only that port, while any other index, such as -1, sets every port.
        // The asserts expect each targeted port to be empty and to have no craft.
        if (portIndex >= 0 && portIndex < this.fighters.Length)
        {
            ref ModuleFighter ptr = ref this.fighters[portIndex];
            Assert.Zero(ptr.count);
            Assert.Zero(ptr.craftId);
            ptr.itemId = itemId;
            return;
        }
        for (int i = 0; i < this.fighters.Length; i++)
        {
            ref ModuleFighter ptr = ref this.fighters[i];
            Assert.Zero(ptr.count);
            Assert.Zero(ptr.craftId);
            ptr.itemId = itemId;
        }
    }

    // Token: 0x06000515 RID: 1301 RVA: 0x002BE464 File Offset: 0x002BC664
    public void SetItemId(int portIndex, int itemId, ECraftSize sizeFilter)
    {
        // Works like the overload above, but only ports whose size equals sizeFilter change. A
        // valid index pointing at a port of another size changes nothing.
        if (portIndex >= 0 && portIndex < this.fighters.Length)
        {
            ref ModuleFighter ptr = ref this.fighters[portIndex];
            Assert.Zero(ptr.count);
            Assert.Zero(ptr.craftId);
            if (ptr.size == sizeFilter)
            {
                ptr.itemId = itemId;
                return;
            }
        }
        else
        {
            for (int i = 0; i < this.fighters.Length; i++)
            {
                ref ModuleFighter ptr = ref this.fighters[i];
                Assert.Zero(ptr.count);
                Assert.Zero(ptr.craftId);
                if (ptr.size == sizeFilter)
                {
                    ptr.itemId = itemId;
                }
            }
        }
    }

    // Token: 0x06000516 RID: 1302 RVA: 0x002BE4F8 File Offset: 0x002BC6F8
    public bool AddFighterToPort(int fighterIndex, int itemId)
    {
        // Fails on an occupied port or an unknown prototype or item. Space fleets match the port
        // size to the item's small or large space-fighter flag, and ground fleets need
        // isGroundFighter.
        ref ModuleFighter ptr = ref this.fighters[fighterIndex];
        if (ptr.count > 0)
        {
            return false;
        }
        FleetProto fleetProto = LDB.fleets.Select(this.protoId);
        if (fleetProto == null)
        {
            return false;
        }
        ItemProto itemProto = LDB.items.Select(itemId);
        if (itemProto == null)
        {
            return false;
        }
        if (fleetProto.IsSpace)
        {
            if (ptr.size == ECraftSize.Small)
            {
                if (!itemProto.isSmallSpaceFighter)
                {
                    return false;
                }
            }
            else if (ptr.size == ECraftSize.Large)
            {
                if (!itemProto.isLargeSpaceFighter)
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        else if (!itemProto.isGroundFighter)
        {
            return false;
        }
        // A port holds at most one fighter, so count is set to 1.
        ptr.itemId = itemId;
        ptr.count = 1;
        return true;
    }

    // Token: 0x06000517 RID: 1303 RVA: 0x002BE590 File Offset: 0x002BC790
    public void TakeFighterFromPort(int fighterIndex, ref int itemId, ref int count)
    {
        ref ModuleFighter ptr = ref this.fighters[fighterIndex];
        // An empty port reports itemId 0 and count 0. Otherwise the port hands over one unit and
        // is marked empty, but it keeps its itemId.
        if (ptr.count == 0)
        {
            itemId = 0;
            count = 0;
            return;
        }
        itemId = ptr.itemId;
        count = 1;
        ptr.count = 0;
    }

    // Token: 0x06000518 RID: 1304 RVA: 0x002BE5CF File Offset: 0x002BC7CF
    public void ClearFighterCount(int fighterIndex)
    {
        this.fighters[fighterIndex].count = 0;
    }

    // Token: 0x06000519 RID: 1305 RVA: 0x002BE5D7 File Offset: 0x002BC7D7
    public void ClearFleetForeignKey()
    {
        this.fleetId = 0;
        // Keeps each port's itemId, size and formation, and zeroes only craftId and count.
        for (int i = 0; i < this.fighters.Length; i++)
        {
            this.fighters[i].ClearFighterForeignKey();
        }
    }

    // Token: 0x0600051A RID: 1306 RVA: 0x002BE600 File Offset: 0x002BC800
    public void Free()
    {
        // fighters becomes null, so fighterCount, Export and the port methods need Create or
        // Import to run again first.
        this.fleetAstroId = 0;
        this.fleetId = 0;
        this.protoId = 0;
        this.inCommand = false;
        this.fighters = null;
    }

    // Token: 0x0600051B RID: 1307 RVA: 0x002BE624 File Offset: 0x002BC824
    public void Export(BinaryWriter w)
    {
        // Version 1 layout. rowInUI and colInUI are written as 16-bit values, so they must fit in
        // a short to load unchanged.
        w.Write(1);
        w.Write(this.fleetAstroId);
        w.Write(this.fleetId);
        w.Write(this.protoId);
        w.Write(this.inCommand);
        w.Write(this.fleetEnabled);
        w.Write(this.fighters.Length);
        for (int i = 0; i < this.fighters.Length; i++)
        {
            ModuleFighter moduleFighter = this.fighters[i];
            w.Write(moduleFighter.itemId);
            w.Write(moduleFighter.craftId);
            w.Write(moduleFighter.count);
            w.Write((int)moduleFighter.size);
            w.Write((short)moduleFighter.rowInUI);
            w.Write((short)moduleFighter.colInUI);
            w.Write(moduleFighter.formDesc.formFunc);
            w.Write(moduleFighter.formDesc.formPos.x);
            w.Write(moduleFighter.formDesc.formPos.y);
            w.Write(moduleFighter.formDesc.formPos.z);
            w.Write(moduleFighter.formDesc.formRot.x);
            w.Write(moduleFighter.formDesc.formRot.y);
            w.Write(moduleFighter.formDesc.formRot.z);
            w.Write(moduleFighter.formDesc.formRot.w);
            w.Write(moduleFighter.formDesc.formParam0);
        }
    }

    // Token: 0x0600051C RID: 1308 RVA: 0x002BE7C0 File Offset: 0x002BC9C0
    public void Import(BinaryReader r)
    {
        int num = r.ReadInt32();
        this.fleetAstroId = r.ReadInt32();
        this.fleetId = r.ReadInt32();
        this.protoId = r.ReadInt32();
        this.inCommand = r.ReadBoolean();
        // Version 0 data has no fleetEnabled field, so such fleets load as enabled.
        if (num >= 1)
        {
            this.fleetEnabled = r.ReadBoolean();
        }
        else
        {
            this.fleetEnabled = true;
        }
        // The port count comes from the stream, not from the prototype, so a saved fleet keeps its
        // own number of ports.
        int num2 = r.ReadInt32();
        this.fighters = new ModuleFighter[num2];
        for (int i = 0; i < num2; i++)
        {
            ref ModuleFighter ptr = ref this.fighters[i];
            ptr.itemId = r.ReadInt32();
            ptr.craftId = r.ReadInt32();
            ptr.count = r.ReadInt32();
            ptr.size = (ECraftSize)r.ReadInt32();
            ptr.rowInUI = (int)r.ReadInt16();
            ptr.colInUI = (int)r.ReadInt16();
            ptr.formDesc.formFunc = r.ReadInt32();
            ptr.formDesc.formPos.x = r.ReadSingle();
            ptr.formDesc.formPos.y = r.ReadSingle();
            ptr.formDesc.formPos.z = r.ReadSingle();
            ptr.formDesc.formRot.x = r.ReadSingle();
            ptr.formDesc.formRot.y = r.ReadSingle();
            ptr.formDesc.formRot.z = r.ReadSingle();
            ptr.formDesc.formRot.w = r.ReadSingle();
            ptr.formDesc.formParam0 = r.ReadSingle();
        }
    }
}
