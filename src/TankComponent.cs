/*
 * Models one fluid tank as a value type that joins a chain of tanks through lastTankId and
 * nextTankId. It holds a single fluid type with a unit count and an accumulated inc total, and
 * connects to up to four belts. GameTick runs belt exchange only for tanks with isBottom set.
 * There it moves single units between belts and the tank, and while the tank is full it forwards
 * belt input along the chain to another tank that can still accept it. TickOutput pushes up to two
 * units per call into the tank named by lastTankId. Both methods change neighbours only through
 * factory.factoryStorage.tankPool, because locals read from the pool are copies.
 */
using System.IO;

public struct TankComponent
{
    /// <summary>
    /// Index of this tank in factoryStorage.tankPool; the overflow search in GameTick compares a
    /// candidate's id with it to detect that no other target was found.
    /// </summary>
    public int id;
    public int entityId;
    /// <summary>
    /// Pool index of the neighbour that TickOutput fills and that the overflow search steps back
    /// to; 0 means there is none.
    /// </summary>
    public int lastTankId;
    /// <summary>
    /// Pool index of the next tank in the chain, where the overflow search in GameTick starts; 0
    /// means there is none.
    /// </summary>
    public int nextTankId;
    /// <summary>
    /// Belt ids for the four connection slots; GameTick skips a slot whose id is 0 or less, and the
    /// matching isOutput flag decides whether the slot feeds the belt or draws from it.
    /// </summary>
    public int belt0;
    public int belt1;
    public int belt2;
    public int belt3;
    public bool isOutput0;
    public bool isOutput1;
    public bool isOutput2;
    public bool isOutput3;
    /// <summary>
    /// Pulls from belts of a known fluid are only attempted while fluidCount is below this value.
    /// </summary>
    public int fluidCapacity;
    public int fluidCount;
    /// <summary>
    /// Sum of the inc values of all stored units, not a per-unit value; a per-unit share is derived
    /// as fluidInc / fluidCount whenever units leave.
    /// </summary>
    public int fluidInc;
    /// <summary>
    /// Item id of the stored fluid; 0 means no type yet, and the tank adopts the first fluid it
    /// receives from a belt or a neighbour.
    /// </summary>
    public int fluidId;
    /// <summary>
    /// These two flags gate this tank's outflow to belts and neighbours, and its inflow from belts
    /// and neighbours.
    /// </summary>
    public bool outputSwitch;
    public bool inputSwitch;
    /// <summary>
    /// Only tanks with this flag set exchange fluid with belts in GameTick.
    /// </summary>
    public bool isBottom;
    public const int FLOW_VELOCITY = 2;

    /// <summary>
    /// Zeroes every field, including the chain links, the belt slots and both switches.
    /// </summary>
    public void SetEmpty()
    {
        this.id = 0;
        this.entityId = 0;
        this.lastTankId = 0;
        this.nextTankId = 0;
        this.belt0 = 0;
        this.belt1 = 0;
        this.belt2 = 0;
        this.belt3 = 0;
        this.isOutput0 = false;
        this.isOutput1 = false;
        this.isOutput2 = false;
        this.isOutput3 = false;
        this.fluidCapacity = 0;
        this.fluidCount = 0;
        this.fluidInc = 0;
        this.fluidId = 0;
        this.outputSwitch = false;
        this.inputSwitch = false;
        this.isBottom = false;
    }

    /// <summary>
    /// Writes a leading int version of 1, then every field in declaration order; Import reads them
    /// back in exactly this order.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(1);
        w.Write(this.id);
        w.Write(this.entityId);
        w.Write(this.lastTankId);
        w.Write(this.nextTankId);
        w.Write(this.belt0);
        w.Write(this.belt1);
        w.Write(this.belt2);
        w.Write(this.belt3);
        w.Write(this.isOutput0);
        w.Write(this.isOutput1);
        w.Write(this.isOutput2);
        w.Write(this.isOutput3);
        w.Write(this.fluidCapacity);
        w.Write(this.fluidCount);
        w.Write(this.fluidInc);
        w.Write(this.fluidId);
        w.Write(this.outputSwitch);
        w.Write(this.inputSwitch);
        w.Write(this.isBottom);
    }

    public void Import(BinaryReader r)
    {
        // Version 0 data has no fluidInc field, so that field is read only for version 1 or later
        // and otherwise set to 0; all other fields share one layout.
        int version = r.ReadInt32();
        this.id = r.ReadInt32();
        this.entityId = r.ReadInt32();
        this.lastTankId = r.ReadInt32();
        this.nextTankId = r.ReadInt32();
        this.belt0 = r.ReadInt32();
        this.belt1 = r.ReadInt32();
        this.belt2 = r.ReadInt32();
        this.belt3 = r.ReadInt32();
        this.isOutput0 = r.ReadBoolean();
        this.isOutput1 = r.ReadBoolean();
        this.isOutput2 = r.ReadBoolean();
        this.isOutput3 = r.ReadBoolean();
        this.fluidCapacity = r.ReadInt32();
        this.fluidCount = r.ReadInt32();
        if (version >= 1)
            this.fluidInc = r.ReadInt32();
        else
            this.fluidInc = 0;
        this.fluidId = r.ReadInt32();
        this.outputSwitch = r.ReadBoolean();
        this.inputSwitch = r.ReadBoolean();
        this.isBottom = r.ReadBoolean();
    }

    /// <summary>
    /// Moves at most two units from this tank into the tank at lastTankId. This happens only when
    /// this tank's output is open, the target's input is open, and the target either has no fluid
    /// type or holds the same fluid.
    /// </summary>
    public void TickOutput(PlanetFactory factory)
    {
        if (lastTankId > 0 && outputSwitch)
        {
            FactoryStorage fs = factory.factoryStorage;
            // tankComponent is a copy of the pool entry used only for reads; every change to the
            // target goes through fs.tankPool[lastTankId] so it reaches the pool.
            TankComponent tankComponent = fs.tankPool[lastTankId];
            // A target with fluidId 0 accepts any fluid; one holding another fluid stops the
            // transfer.
            if (!tankComponent.inputSwitch || (tankComponent.fluidId > 0 && tankComponent.fluidId != fluidId))
            {
                return;
            }
            // True when the target has room for a full two-unit step. Example: with capacity 100,
            // a count of 98 takes this branch and 99 goes to the else branch.
            if (tankComponent.fluidCount <= tankComponent.fluidCapacity - 2)
            {
                if (fluidCount >= 2)
                {
                    // An untyped target adopts this tank's fluid before it receives any.
                    if (tankComponent.fluidId == 0)
                    {
                        fs.tankPool[lastTankId].fluidId = fluidId;
                    }
                    // split_inc works on the copies mm and im, so its ref updates are discarded
                    // and the returned share is subtracted here instead. Example: 5 units holding
                    // inc 13 give a share of 4 for 2 units, leaving 3 units with 9.
                    int mm = fluidCount;
                    int im = fluidInc;
                    int flow = 2;
                    int flowInc = split_inc(ref mm, ref im, flow);
                    fluidCount -= flow;
                    fluidInc -= flowInc;
                    fs.tankPool[lastTankId].fluidCount += flow;
                    fs.tankPool[lastTankId].fluidInc += flowInc;
                    return;
                }
                if (fluidCount > 0)
                {
                    // A single remaining unit moves with all of its inc, and this tank clears its
                    // fluidId because it is now empty.
                    if (fluidCount < 2)
                    {
                        if (tankComponent.fluidId == 0)
                        {
                            fs.tankPool[lastTankId].fluidId = fluidId;
                        }
                        int mm = fluidCount;
                        int im = fluidInc;
                        fluidCount = 0;
                        fluidInc = 0;
                        if (fluidId != 0)
                            fluidId = 0;
                            
                        fs.tankPool[lastTankId].fluidCount += mm;
                        fs.tankPool[lastTankId].fluidInc += im;
                        return;
                    }
                }
            }
            else
            {
                if (tankComponent.fluidCount >= tankComponent.fluidCapacity )
                {
                    return;
                }
                // Here the count lies strictly between capacity minus 2 and capacity, so it equals
                // capacity minus 1 and space is always 1.
                if (tankComponent.fluidCount > tankComponent.fluidCapacity - 2)
                {
                    int space = tankComponent.fluidCapacity - tankComponent.fluidCount;
                    // Moves exactly the free space, with that many units' share of inc computed by
                    // split_inc.
                    if (fluidCount >= space)
                    {
                        if (tankComponent.fluidId == 0)
                        {
                            fs.tankPool[lastTankId].fluidId = fluidId;
                        }
                        int mm = fluidCount;
                        int im = fluidInc;
                        int flow = space;
                        int flowInc = split_inc(ref mm, ref im, flow);
                        fluidCount -= flow;
                        fluidInc -= flowInc;
                        fs.tankPool[lastTankId].fluidCount += flow;
                        fs.tankPool[lastTankId].fluidInc += flowInc;
                        return;
                    }
                    if (fluidCount <= 0)
                    {
                        return;
                    }
                    if (fluidCount < space)
                    {
                        if (tankComponent.fluidId == 0)
                        {
                            fs.tankPool[lastTankId].fluidId = fluidId;
                        }
                        int mm = fluidCount;
                        int im = fluidInc;
                        fluidCount = 0;
                        fluidInc = 0;
                        if (fluidId != 0)
                            fluidId = 0;
                        fs.tankPool[lastTankId].fluidCount += mm;
                        fs.tankPool[lastTankId].fluidInc += im;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the belt exchange for one tick, handling slots 0 to 3 in order with the same logic per
    /// slot. An output slot emits one unit, while an input slot pulls from the belt and, when the
    /// tank is full, forwards belt items to another tank in the chain.
    /// </summary>
    public void GameTick(PlanetFactory factory)
    {
        // Clamps a negative inc total to 0 before any per-unit share is derived from it; this runs
        // even for tanks without isBottom.
        if (fluidInc < 0)
        {
            fluidInc = 0;
        }

        if (!isBottom)
        {
            return;
        }

        CargoTraffic ct = factory.cargoTraffic;
        FactoryStorage fs = factory.factoryStorage;
        if (belt0 > 0)
        {
            // An output slot needs the tank-wide outputSwitch; with it closed, the slot falls
            // through to the input check, which its isOutput flag then rejects.
            if (isOutput0 && outputSwitch)
            {
                if (fluidId > 0 && fluidCount > 0)
                {
                    // The per-unit inc is the integer average and the remainder stays in the tank.
                    // Example: 10 units with inc 25 send 2 with the unit, leaving 9 units and 23.
                    // The tank is debited only when the insert succeeds.
                    int inc = (((fluidInc == 0) ? 0 : (fluidInc / fluidCount)));
                    if (ct.TryInsertItemAtHead(belt0, fluidId, 1, (byte)inc))
                    {
                        fluidCount -= 1;
                        fluidInc -= inc;
                    }
                }
            }
            else if (!isOutput0 && inputSwitch)
            {
                // For a known fluid, one stack matching fluidId is taken from the belt rear and
                // its count and inc are added.
                if (fluidId > 0 && fluidCount < fluidCapacity)
                {
                    byte incO;
                    if (ct.TryPickItemAtRear(belt0, fluidId, null, out var stack, out incO) > 0)
                    {
                        fluidCount += stack;
                        fluidInc += incO;
                    }
                }

                // A tank with no fluid type takes any item listed in ItemProto.fluids, and the
                // returned id becomes its fluidId.
                if (fluidId == 0)
                {
                    byte incO;
                    int id2;
                    if ((id2 = ct.TryPickItemAtRear(belt0, 0, ItemProto.fluids, out var stack2, out incO)) > 0)
                    {
                        fluidId = id2;
                        fluidCount += stack2;
                        fluidInc += incO;
                    }
                }

                // Overflow starts when this tank is full and the belt rear still carries its
                // fluid. The search begins at the next tank and follows nextTankId links while
                // tanks are full, settling on a target in bottomTank.
                if (fluidCount >= fluidCapacity && ct.GetItemIdAtRear(belt0) == fluidId && nextTankId > 0)
                {
                    TankComponent lastTankComp = fs.tankPool[nextTankId];
                    TankComponent bottomTank = lastTankComp;
                    while (lastTankComp.fluidCount >= lastTankComp.fluidCapacity)
                    {
                        // This is the tank that bottomTank names in lastTankId; if it holds a
                        // different fluid, the search stops there.
                        TankComponent lastTankComp2 = fs.tankPool[bottomTank.lastTankId];
                        if (lastTankComp.fluidId != lastTankComp2.fluidId)
                        {
                            bottomTank = lastTankComp2;
                            break;
                        }

                        // A full tank with open input passes the search on to its own next tank.
                        // At the chain's end, bottomTank.id is set to this tank's id on the local
                        // copy only, which makes canPass false below.
                        if (lastTankComp.inputSwitch)
                        {
                            if (lastTankComp.nextTankId > 0)
                            {
                                lastTankComp = fs.tankPool[lastTankComp.nextTankId];
                                bottomTank = lastTankComp;
                                continue;
                            }

                            bottomTank.id = id;
                            break;
                        }

                        // A full tank with closed input sends the search back to the tank named in
                        // bottomTank's lastTankId.
                        bottomTank = fs.tankPool[bottomTank.lastTankId];
                        break;
                    }

                    // If the chosen tank refuses input, or holds a non-empty fluid that differs
                    // from the tank before it, the target falls back to that previous tank.
                    TankComponent nextTankComp = fs.tankPool[bottomTank.lastTankId];
                    if (!bottomTank.inputSwitch || (bottomTank.fluidId != nextTankComp.fluidId && bottomTank.fluidId != 0))
                    {
                        bottomTank = nextTankComp;
                    }

                    bool canPass = true;
                    // Forwarding also needs room in the target and an open output on the tank
                    // before it, much like the switch checks TickOutput makes between neighbours.
                    if (bottomTank.id == id || bottomTank.fluidCount >= bottomTank.fluidCapacity || !nextTankComp.outputSwitch)
                    {
                        canPass = false;
                    }

                    if (canPass)
                    {
                        // The picked stack goes straight into the target's pool entry, which
                        // adopts the fluid when its count is 0; this tank's own count does not
                        // change.
                        if (ct.TryPickItemAtRear(belt0, fluidId, null, out var stack, out var incO) > 0)
                        {
                            if (fs.tankPool[bottomTank.id].fluidCount == 0)
                            {
                                fs.tankPool[bottomTank.id].fluidId = fluidId;
                            }

                            fs.tankPool[bottomTank.id].fluidCount += stack;
                            fs.tankPool[bottomTank.id].fluidInc += incO;
                        }
                    }
                }
            }
        }

        // Slot 1 repeats the slot 0 logic with belt1 and isOutput1, so a change to one slot's
        // handling has to be made in all four.
        if (belt1 > 0)
        {
            if (isOutput1 && outputSwitch)
            {
                if (fluidId > 0 && fluidCount > 0)
                {
                    int inc = (((fluidInc == 0) ? 0 : (fluidInc / fluidCount)));
                    if (ct.TryInsertItemAtHead(belt1, fluidId, 1, (byte)inc))
                    {
                        fluidCount -= 1;
                        fluidInc -= inc;
                    }
                }
            }
            else if (!isOutput1 && inputSwitch)
            {
                if (fluidId > 0 && fluidCount < fluidCapacity)
                {
                    byte incO;
                    if (ct.TryPickItemAtRear(belt1, fluidId, null, out var stack, out incO) > 0)
                    {
                        fluidCount += stack;
                        fluidInc += incO;
                    }
                }

                if (fluidId == 0)
                {
                    byte incO;
                    int id2;
                    if ((id2 = ct.TryPickItemAtRear(belt1, 0, ItemProto.fluids, out var stack2, out incO)) > 0)
                    {
                        fluidId = id2;
                        fluidCount += stack2;
                        fluidInc += incO;
                    }
                }

                if (fluidCount >= fluidCapacity && ct.GetItemIdAtRear(belt1) == fluidId && nextTankId > 0)
                {
                    TankComponent lastTankComp3 = fs.tankPool[nextTankId];
                    TankComponent bottomTank2 = lastTankComp3;
                    while (lastTankComp3.fluidCount >= lastTankComp3.fluidCapacity)
                    {
                        TankComponent lastTankComp4 = fs.tankPool[bottomTank2.lastTankId];
                        if (lastTankComp3.fluidId != lastTankComp4.fluidId)
                        {
                            bottomTank2 = lastTankComp4;
                            break;
                        }

                        if (lastTankComp3.inputSwitch)
                        {
                            if (lastTankComp3.nextTankId > 0)
                            {
                                lastTankComp3 = fs.tankPool[lastTankComp3.nextTankId];
                                bottomTank2 = lastTankComp3;
                                continue;
                            }

                            bottomTank2.id = id;
                            break;
                        }

                        bottomTank2 = fs.tankPool[bottomTank2.lastTankId];
                        break;
                    }

                    TankComponent nextTankComp2 = fs.tankPool[bottomTank2.lastTankId];
                    if (!bottomTank2.inputSwitch || (bottomTank2.fluidId != nextTankComp2.fluidId && bottomTank2.fluidId != 0))
                    {
                        bottomTank2 = nextTankComp2;
                    }

                    bool canPass2 = true;
                    if (bottomTank2.id == id || bottomTank2.fluidCount >= bottomTank2.fluidCapacity || !nextTankComp2.outputSwitch)
                    {
                        canPass2 = false;
                    }

                    if (canPass2)
                    {
                        if (ct.TryPickItemAtRear(belt1, fluidId, null, out var stack, out var incO) > 0)
                        {
                            if (fs.tankPool[bottomTank2.id].fluidCount == 0)
                            {
                                fs.tankPool[bottomTank2.id].fluidId = fluidId;
                            }

                            fs.tankPool[bottomTank2.id].fluidCount += stack;
                            fs.tankPool[bottomTank2.id].fluidInc += incO;
                        }
                    }
                }
            }
        }

        // Slot 2 repeats the same logic with belt2 and isOutput2.
        if (belt2 > 0)
        {
            if (isOutput2 && outputSwitch)
            {
                if (fluidId > 0 && fluidCount > 0)
                {
                    int inc = (((fluidInc == 0) ? 0 : (fluidInc / fluidCount)));
                    if (ct.TryInsertItemAtHead(belt2, fluidId, 1, (byte)inc))
                    {
                        fluidCount -= 1;
                        fluidInc -= inc;
                    }
                }
            }
            else if (!isOutput2 && inputSwitch)
            {
                if (fluidId > 0 && fluidCount < fluidCapacity)
                {
                    byte incO;
                    if (ct.TryPickItemAtRear(belt2, fluidId, null, out var stack, out incO) > 0)
                    {
                        fluidCount += stack;
                        fluidInc += incO;
                    }
                }

                if (fluidId == 0)
                {
                    byte incO;
                    int id2;
                    if ((id2 = ct.TryPickItemAtRear(belt2, 0, ItemProto.fluids, out var stack2, out incO)) > 0)
                    {
                        fluidId = id2;
                        fluidCount += stack2;
                        fluidInc += incO;
                    }
                }

                if (fluidCount >= fluidCapacity && ct.GetItemIdAtRear(belt2) == fluidId && nextTankId > 0)
                {
                    TankComponent lastTankComp5 = fs.tankPool[nextTankId];
                    TankComponent bottomTank3 = lastTankComp5;
                    while (lastTankComp5.fluidCount >= lastTankComp5.fluidCapacity)
                    {
                        TankComponent lastTankComp6 = fs.tankPool[bottomTank3.lastTankId];
                        if (lastTankComp5.fluidId != lastTankComp6.fluidId)
                        {
                            bottomTank3 = lastTankComp6;
                            break;
                        }

                        if (lastTankComp5.inputSwitch)
                        {
                            if (lastTankComp5.nextTankId > 0)
                            {
                                lastTankComp5 = fs.tankPool[lastTankComp5.nextTankId];
                                bottomTank3 = lastTankComp5;
                                continue;
                            }

                            bottomTank3.id = id;
                            break;
                        }

                        bottomTank3 = fs.tankPool[bottomTank3.lastTankId];
                        break;
                    }

                    TankComponent nextTankComp3 = fs.tankPool[bottomTank3.lastTankId];
                    if (!bottomTank3.inputSwitch || (bottomTank3.fluidId != nextTankComp3.fluidId && bottomTank3.fluidId != 0))
                    {
                        bottomTank3 = nextTankComp3;
                    }

                    bool canPass3 = true;
                    if (bottomTank3.id == id || bottomTank3.fluidCount >= bottomTank3.fluidCapacity || !nextTankComp3.outputSwitch)
                    {
                        canPass3 = false;
                    }

                    if (canPass3)
                    {
                        if (ct.TryPickItemAtRear(belt2, fluidId, null, out var stack, out var incO) > 0)
                        {
                            if (fs.tankPool[bottomTank3.id].fluidCount == 0)
                            {
                                fs.tankPool[bottomTank3.id].fluidId = fluidId;
                            }

                            fs.tankPool[bottomTank3.id].fluidCount += stack;
                            fs.tankPool[bottomTank3.id].fluidInc += incO;
                        }
                    }
                }
            }
        }

        // Slot 3 is last, so it uses early returns instead of nesting, with the same outcome as
        // the other slots.
        if (belt3 <= 0)
        {
            return;
        }

        if (isOutput3 && outputSwitch)
        {
            if (fluidId > 0 && fluidCount > 0)
            {
                int inc = (((fluidInc == 0) ? 0 : (fluidInc / fluidCount)));
                if (ct.TryInsertItemAtHead(belt3, fluidId, 1, (byte)inc))
                {
                    fluidCount -= 1;
                    fluidInc -= inc;
                }
            }

            return;
        }

        if (!isOutput3 && inputSwitch)
        {
            if (fluidId > 0 && fluidCount < fluidCapacity)
            {
                byte incO;
                if ((ct.TryPickItemAtRear(belt3, fluidId, null, out var stack, out incO)) > 0)
                {
                    fluidCount += stack;
                    fluidInc += incO;
                }
            }

            if (fluidId == 0)
            {
                byte incO;
                int id2;
                if ((id2 = ct.TryPickItemAtRear(belt3, 0, ItemProto.fluids, out var stack2, out incO)) > 0)
                {
                    fluidId = id2;
                    fluidCount += stack2;
                    fluidInc += incO;
                }
            }

            // Same overflow forwarding as the earlier slots, here drawing from belt3.
            if (fluidCount >= fluidCapacity && ct.GetItemIdAtRear(belt3) == fluidId && nextTankId > 0)
            {
                TankComponent lastTankComp = fs.tankPool[nextTankId];
                TankComponent bottomTank = lastTankComp;
                while (lastTankComp.fluidCount >= lastTankComp.fluidCapacity)
                {
                    TankComponent lastTankComp2 = fs.tankPool[bottomTank.lastTankId];
                    if (lastTankComp.fluidId != lastTankComp2.fluidId)
                    {
                        bottomTank = lastTankComp2;
                        break;
                    }

                    if (lastTankComp.inputSwitch)
                    {
                        if (lastTankComp.nextTankId > 0)
                        {
                            lastTankComp = fs.tankPool[lastTankComp.nextTankId];
                            bottomTank = lastTankComp;
                            continue;
                        }

                        bottomTank.id = id;
                        break;
                    }

                    bottomTank = fs.tankPool[bottomTank.lastTankId];
                    break;
                }

                TankComponent nextTankComp = fs.tankPool[bottomTank.lastTankId];
                if (!bottomTank.inputSwitch || (bottomTank.fluidId != nextTankComp.fluidId && bottomTank.fluidId != 0))
                {
                    bottomTank = nextTankComp;
                }

                bool canPass = true;
                if (bottomTank.id == id || bottomTank.fluidCount >= bottomTank.fluidCapacity || !nextTankComp.outputSwitch)
                {
                    canPass = false;
                }

                if (canPass)
                {
                    if (ct.TryPickItemAtRear(belt3, fluidId, null, out var stack, out var incO) > 0)
                    {
                        if (fs.tankPool[bottomTank.id].fluidCount == 0)
                        {
                            fs.tankPool[bottomTank.id].fluidId = fluidId;
                        }

                        fs.tankPool[bottomTank.id].fluidCount += stack;
                        fs.tankPool[bottomTank.id].fluidInc += incO;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each switch setter leaves the flag alone when it already has the requested value; TickOutput
    /// and GameTick read the flags on their next call.
    /// </summary>
    public void SetOutputSwitchOpen()
    {
        if (outputSwitch)
        {
            return;
        }

        outputSwitch = true;
    }

    public void SetOutputSwitchClose()
    {
        if (!outputSwitch)
        {
            return;
        }

        outputSwitch = false;
    }

    public void SetInputSwitchOpen()
    {
        if (inputSwitch)
        {
            return;
        }

        inputSwitch = true;
    }

    public void SetInputSwitchClose()
    {
        if (!inputSwitch)
        {
            return;
        }

        inputSwitch = false;
    }

    /// <summary>
    /// Assigns a belt and its direction to slot 0 to 3, and any other slot value changes nothing.
    /// Passing belt 0 detaches the slot, since GameTick skips belts that are not positive.
    /// </summary>
    public void AlterBelt(int slot, int belt, bool isOutput)
    {
        if (slot == 0)
        {
            belt0 = belt;
            isOutput0 = isOutput;
            return;
        }

        if (slot == 1)
        {
            belt1 = belt;
            isOutput1 = isOutput;
            return;
        }

        if (slot == 2)
        {
            belt2 = belt;
            isOutput2 = isOutput;
            return;
        }

        if (slot == 3)
        {
            belt3 = belt;
            isOutput3 = isOutput;
        }
    }

    /// <summary>
    /// Splits an inc total m held by n units and returns the inc for p units taken out, updating n
    /// and m to what remains. The share is the integer average times p, plus the remainder m mod n
    /// minus the units left, when that is positive. Example: n 3, m 8 and p 2 give average 2,
    /// remainder 2 and 1 unit left, so it returns 5 and leaves m at 3. With n 0 it returns 0 and
    /// changes nothing.
    /// </summary>
    private int split_inc(ref int n, ref int m, int p)
    {
        if (n == 0) return 0;
        int a = m / n;
        int b = m - a * n;
        n = n - p;
        b -= n;
        a = (b > 0) ? a * p + b : a * p;
        m = m - a;
        return a;
    }
}
