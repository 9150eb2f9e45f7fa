/*
 * Turns the power system's networks, nodes, consumers, generators and exchangers into flat arrays,
 * uploads them to compute buffers, and draws them procedurally as quads, one quad per entry. Each
 * network's current value reaches the shaders through a shared _Powers buffer. Init allocates the
 * line and network buffers and takes the materials from Configs. RefreshPowerNodes must run before
 * Update or any Draw call, because it copies the cursors, sizes the per-kind arrays to the source
 * pools and fills them. RefreshPowerConsumers rebuilds only the consumer entries, Update refreshes
 * only generator and exchanger radii, and each Draw method copies the network values before
 * drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerSystemRenderer
{
    /// <summary>
    /// Static display flags shared by every instance and cleared by RevertStaticSettings.
    /// </summary>
    public static bool forceArcsOff;
    public static bool forceLinesOn;
    public static bool forceDisksOn;
    public static bool forceConsumersOn;

    public PowerSystem powerSystem;
    /// <summary>
    /// Line segments between connected nodes, rebuilt from scratch on every RefreshPowerNodes.
    /// </summary>
    public List<PowerConnRD> connArr;
    /// <summary>
    /// Disk arrays indexed by component id and sized to the matching source pool. Slot 0 is never
    /// filled by the refresh loops.
    /// </summary>
    public PowerDiskRD[] nodeArr;
    public PowerDiskRD[] consumerArr;
    public PowerDiskRD[] genArr;
    public PowerDiskRD[] excArr;
    public ComputeBuffer connBuffer;
    public ComputeBuffer nodeBuffer;
    public ComputeBuffer consumerBuffer;
    public ComputeBuffer genBuffer;
    public ComputeBuffer excBuffer;
    /// <summary>
    /// Cursors copied from powerSystem in RefreshPowerNodes (consumerCursor also in
    /// RefreshPowerConsumers). They bound both the fill loops and the number of quads drawn.
    /// </summary>
    int nodeCursor;
    int consumerCursor;
    int genCursor;
    int excCursor;
    public int connCapacity;
    public int nodeCapacity;
    public int consumerCapacity;
    public int genCapacity;
    public int excCapacity;
    Material connMaterial;
    Material connMaterial2;
    Material nodeMaterial;
    Material consumerMaterial;
    Material genMaterial;
    Material excMaterial;
    /// <summary>
    /// CPU copy of powerSystem.networkServes indexed by network id; networkBuffer is its GPU mirror
    /// and is bound as _Powers.
    /// </summary>
    float[] networkPowers;
    ComputeBuffer networkBuffer;
    /// <summary>
    /// Set only on the growing path of SetNetworkCapacity. After the first allocation it stays 0,
    /// so each Draw call enters SetNetworkCapacity, which returns early unless the source array is
    /// longer than networkPowers.
    /// </summary>
    int networkCapacity;

    public static bool powerGraphOn;

    /// <summary>
    /// Resets all static display flags to false.
    /// </summary>
    public static void RevertStaticSettings()
    {
        PowerSystemRenderer.forceArcsOff = false;
        PowerSystemRenderer.forceLinesOn = false;
        PowerSystemRenderer.forceDisksOn = false;
        PowerSystemRenderer.forceConsumersOn = false;
        PowerSystemRenderer.powerGraphOn = false;
    }

    public void Init()
    {
        this.connArr = new List<PowerConnRD>();
        this.nodeArr = null;
        this.consumerArr = null;
        this.genArr = null;
        this.excArr = null;
        this.nodeCursor = 0;
        this.consumerCursor = 0;
        this.genCursor = 0;
        this.excCursor = 0;
        this.connCapacity = 0;
        this.nodeCapacity = 0;
        this.consumerCapacity = 0;
        this.genCapacity = 0;
        this.excCapacity = 0;
        // Lines start with room for 1024 entries. The disk buffers are created later by
        // RefreshPowerNodes, once the pool lengths are known.
        this.SetConnCapacity(1024);
        this.SetNetworkCapacity(512);
        this.connMaterial = Configs.builtin.powerSystemConnMat;
        this.connMaterial2 = Configs.builtin.powerSystemConnMat2;
        this.nodeMaterial = Configs.builtin.powerSystemNodeMat;
        this.consumerMaterial = Configs.builtin.powerSystemConsumerMat;
        this.genMaterial = Configs.builtin.powerSystemGenMat;
        this.excMaterial = Configs.builtin.powerSystemExcMat;
    }

    /// <summary>
    /// Releases every compute buffer and drops the arrays, cursors and material references. Init
    /// must run again before the renderer is used.
    /// </summary>
    public void Free()
    {
        if(this.connArr != null)
        {
            this.connArr.Clear();
        }
        if(this.connBuffer != null)
        {
            this.connBuffer.Release();
        }
        if (this.nodeBuffer != null)
        {
            this.nodeBuffer.Release();
        }
        if (this.consumerBuffer != null)
        {
            this.consumerBuffer.Release();
        }
        if (this.genBuffer != null)
        {
            this.genBuffer.Release();
        }
        if (this.excBuffer != null)
        {
            this.excBuffer.Release();
        }
        this.connArr = null;
        this.nodeArr = null;
        this.consumerArr = null;
        this.genArr = null;
        this.excArr = null;
        this.connBuffer = null;
        this.nodeBuffer = null;
        this.consumerBuffer = null;
        this.genBuffer = null;
        this.excBuffer = null;
        this.nodeCursor = 0;
        this.consumerCursor = 0;
        this.genCursor = 0;
        this.excCursor = 0;
        this.connCapacity = 0;
        this.nodeCapacity = 0;
        this.consumerCapacity = 0;
        this.genCapacity = 0;
        this.excCapacity = 0;
        this.connMaterial = null;
        this.connMaterial2 = null;
        this.nodeMaterial = null;
        this.consumerMaterial = null;
        this.genMaterial = null;
        this.excMaterial = null;
        this.networkPowers = null;
        this.networkCapacity = 0;
        if(this.networkBuffer != null)
        {
            this.networkBuffer.Release();
            this.networkBuffer = null;
        }
    }

    /// <summary>
    /// Replaces the line buffer with an empty one of the new size; its contents come back on the
    /// next SetData.
    /// </summary>
    public void SetConnCapacity(int newCapacity)
    {
        if(this.connBuffer != null)
        {
            this.connBuffer.Release();
        }
        this.connBuffer = new ComputeBuffer(newCapacity, 28, ComputeBufferType.Default);
        this.connCapacity = newCapacity;
    }

    /// <summary>
    /// This and the next three setters replace the CPU array with a fresh zeroed one and rebuild
    /// the buffer at 20 bytes per entry. Old entries are not kept, so the refresh loop must refill
    /// them.
    /// </summary>
    public void SetNodeCapacity(int newCapacity)
    {
        this.nodeArr = new PowerDiskRD[newCapacity];
        if(this.nodeBuffer != null)
        {
            this.nodeBuffer.Release();
        }
        this.nodeBuffer = new ComputeBuffer(newCapacity, 20, ComputeBufferType.Default);
        this.nodeCapacity = newCapacity;
    }

    public void SetConsumerCapacity(int newCapacity)
    {
        this.consumerArr = new PowerDiskRD[newCapacity];
        if (this.consumerBuffer != null)
        {
            this.consumerBuffer.Release();
        }
        this.consumerBuffer = new ComputeBuffer(newCapacity, 20, ComputeBufferType.Default);
        this.consumerCapacity = newCapacity;
    }

    public void SetGenCapacity(int newCapacity)
    {
        this.genArr = new PowerDiskRD[newCapacity];
        if (this.genBuffer != null)
        {
            this.genBuffer.Release();
        }
        this.genBuffer = new ComputeBuffer(newCapacity, 20, ComputeBufferType.Default);
        this.genCapacity = newCapacity;
    }

    public void SetExcCapacity(int newCapacity)
    {
        this.excArr = new PowerDiskRD[newCapacity];
        if (this.excBuffer != null)
        {
            this.excBuffer.Release();
        }
        this.excBuffer = new ComputeBuffer(newCapacity, 20, ComputeBufferType.Default);
        this.excCapacity = newCapacity;
    }

    /// <summary>
    /// Grows the network arrays, never below 512 entries, and never shrinks them.
    /// </summary>
    public void SetNetworkCapacity(int newCap)
    {
        if (newCap < 512)
        {
            newCap = 512;
        }
        if (this.networkPowers == null)
        {
            // First call: allocates both and returns without touching networkCapacity.
            this.networkPowers = new float[newCap];
            this.networkBuffer = new ComputeBuffer(newCap, 4, ComputeBufferType.Default);
            return;
        }
        int capacityOld = this.networkPowers.Length;
        // A request no larger than the current length is ignored.
        if (newCap <= capacityOld)
        {
            return;
        }
        float[] oldNetworkServes = this.networkPowers;
        this.networkPowers = new float[newCap];
        if(this.networkBuffer != null)
        {
            this.networkBuffer.Release();
        }
        this.networkBuffer = new ComputeBuffer(newCap, 4, ComputeBufferType.Default);
        // Old values are carried over, so the indices that existed before keep their numbers until
        // the next copy from networkServes.
        Array.Copy(oldNetworkServes, this.networkPowers, capacityOld);
        this.networkCapacity = newCap;
    }

    /// <summary>
    /// Rebuilds every disk array and the line list from the current pools, uploads them all, and
    /// rebinds them to the materials.
    /// </summary>
    public void RefreshPowerNodes()
    {
        PowerNetwork[] netPool = this.powerSystem.netPool;
        PowerNodeComponent[] nodePool = this.powerSystem.nodePool;
        PowerConsumerComponent[] consumerPool = this.powerSystem.consumerPool;
        PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
        PowerExchangerComponent[] excPool = this.powerSystem.excPool;
        EntityData[] entityPool = this.powerSystem.factory.entityPool;
        this.connArr.Clear();
        // One struct is reused for every line; because PowerConnRD is a value type, each Add
        // stores a copy.
        PowerConnRD connect = default;
        for (int i = 0; i < netPool.Length; i++)
        {
            PowerNetwork powerNetwork = netPool[i];
            if(powerNetwork != null)
            {
                for(int j = 0; j < powerNetwork.nodes.Count; j++)
                {
                    PowerNetworkStructures.Node node = powerNetwork.nodes[j];
                    for (int k = 0; k < node.lines.Count; k++)
                    {
                        PowerNetworkStructures.Node node2 = node.lines[k];
                        // A pair is emitted only from its lower-id end, so a line listed by both
                        // of its nodes appears once.
                        if (node.id < node2.id)
                        {
                            // The network id stored with a line is its index in netPool.
                            connect.netId = (uint)i;
                            connect.x0 = nodePool[node.id].powerPoint.x;
                            connect.y0 = nodePool[node.id].powerPoint.y;
                            connect.z0 = nodePool[node.id].powerPoint.z;
                            connect.x1 = nodePool[node2.id].powerPoint.x;
                            connect.y1 = nodePool[node2.id].powerPoint.y;
                            connect.z1 = nodePool[node2.id].powerPoint.z;
                            this.connArr.Add(connect);
                        }
                    }
                }
            }
        }
        this.nodeCursor = this.powerSystem.nodeCursor;
        this.consumerCursor = this.powerSystem.consumerCursor;
        this.genCursor = this.powerSystem.genCursor;
        this.excCursor = this.powerSystem.excCursor;
        // Each disk array follows its source pool length exactly and is reallocated only when that
        // length changes.
        if (this.nodeCapacity != nodePool.Length) this.SetNodeCapacity(nodePool.Length);
        if (this.consumerCapacity != consumerPool.Length) this.SetConsumerCapacity(consumerPool.Length);
        if (this.genCapacity != genPool.Length) this.SetGenCapacity(genPool.Length);
        if (this.excCapacity != excPool.Length) this.SetExcCapacity(excPool.Length);
        // Doubles until every line fits, with a floor of 1024. For example, capacity 1024 and 3000
        // lines gives 2048, then 4096.
        if (this.connCapacity < this.connArr.Count)
        {
            int newCapacity = this.connCapacity;
            while (newCapacity < this.connArr.Count)
            {
                newCapacity *= 2;
                // If doubling overflows to a negative value, the loop stops at 1024.
                if (newCapacity < 0)
                {
                    newCapacity = 1024;
                    break;
                }
                if (newCapacity < 1024)
                {
                    newCapacity = 1024;
                }
            }
            this.SetConnCapacity(newCapacity);
        }
        // Ids start at 1. A pool entry whose id equals its index is live; any other entry is
        // zeroed, leaving netId and radius at 0.
        for (int nodeId = 1; nodeId < this.nodeCursor; nodeId++)
        {
            if (nodePool[nodeId].id == nodeId)
            {
                int entityId = nodePool[nodeId].entityId;
                this.nodeArr[nodeId].netId = (uint)nodePool[nodeId].networkId;
                this.nodeArr[nodeId].x = entityPool[entityId].pos.x;
                this.nodeArr[nodeId].y = entityPool[entityId].pos.y;
                this.nodeArr[nodeId].z = entityPool[entityId].pos.z;
                // The disk radius is the cover radius minus 0.3, so a cover radius of 10 gives
                // 9.7.
                this.nodeArr[nodeId].r = nodePool[nodeId].coverRadius - 0.3f;
            }
            else
            {
                this.nodeArr[nodeId].netId = 0U;
                this.nodeArr[nodeId].x = 0f;
                this.nodeArr[nodeId].y = 0f;
                this.nodeArr[nodeId].z = 0f;
                this.nodeArr[nodeId].r = 0f;
            }
        }
        for (int consumerId = 1; consumerId < this.consumerCursor; consumerId++)
        {
            if (consumerPool[consumerId].id == consumerId)
            {
                this.consumerArr[consumerId].netId = (uint)consumerPool[consumerId].networkId;
                this.consumerArr[consumerId].x = consumerPool[consumerId].plugPos.x;
                this.consumerArr[consumerId].y = consumerPool[consumerId].plugPos.y;
                this.consumerArr[consumerId].z = consumerPool[consumerId].plugPos.z;
                // Consumers always get a fixed radius of 0.4.
                this.consumerArr[consumerId].r = 0.4f;
            }
            else
            {
                this.consumerArr[consumerId].netId = 0U;
                this.consumerArr[consumerId].x = 0f;
                this.consumerArr[consumerId].y = 0f;
                this.consumerArr[consumerId].z = 0f;
                this.consumerArr[consumerId].r = 0f;
            }
        }
        for (int genId = 1; genId < this.genCursor; genId++)
        {
            if (genPool[genId].id == genId)
            {
                // Despite its name, this holds the entity's power node id. The generator disk sits
                // at that node's power point, not at the entity position.
                int entityId = entityPool[genPool[genId].entityId].powerNodeId;
                this.genArr[genId].netId = (uint)genPool[genId].networkId;
                this.genArr[genId].x = nodePool[entityId].powerPoint.x;
                this.genArr[genId].y = nodePool[entityId].powerPoint.y;
                this.genArr[genId].z = nodePool[entityId].powerPoint.z;
                // Generators with no fuel mask show while capacityCurrentTick is positive. Fuelled
                // ones show while currentStrength is above 1e-5. The radius is 0.6 when shown and
                // 0 otherwise.
                if (genPool[genId].fuelMask == 0)
                {
                    this.genArr[genId].r = (genPool[genId].capacityCurrentTick > 0L) ? 0.6f : 0f;
                }
                else
                {
                    this.genArr[genId].r = (genPool[genId].currentStrength > 1E-05f) ? 0.6f : 0f;
                }
            }
            else
            {
                this.genArr[genId].netId = 0U;
                this.genArr[genId].x = 0f;
                this.genArr[genId].y = 0f;
                this.genArr[genId].z = 0f;
                this.genArr[genId].r = 0f;
            }
        }
        for (int excId = 1; excId < this.excCursor; excId++)
        {
            if (excPool[excId].id == excId)
            {
                int entityId = entityPool[excPool[excId].entityId].powerNodeId;
                this.excArr[excId].netId = (uint)excPool[excId].networkId;
                this.excArr[excId].x = nodePool[entityId].powerPoint.x;
                this.excArr[excId].y = nodePool[entityId].powerPoint.y;
                this.excArr[excId].z = nodePool[entityId].powerPoint.z;
                // State -1 shows while the exchanger holds any energy, state 1 shows while it is
                // below its maximum, and any other state hides the disk.
                if (excPool[excId].state == -1f)
                {
                    this.excArr[excId].r = (excPool[excId].currPoolEnergy > 0L) ? 0.6f : 0f;
                }
                else if (excPool[excId].state == 1f)
                {
                    this.excArr[excId].r = (excPool[excId].currPoolEnergy < excPool[excId].maxPoolEnergy) ? 0.6f : 0f;
                }
                else
                {
                    this.excArr[excId].r = 0f;
                }
            }
            else
            {
                this.excArr[excId].netId = 0U;
                this.excArr[excId].x = 0f;
                this.excArr[excId].y = 0f;
                this.excArr[excId].z = 0f;
                this.excArr[excId].r = 0f;
            }
        }
        // Each upload covers the whole array, including slot 0 and slots at or above the cursor.
        this.connBuffer.SetData<PowerConnRD>(this.connArr);
        this.nodeBuffer.SetData(this.nodeArr);
        this.consumerBuffer.SetData(this.consumerArr);
        this.genBuffer.SetData(this.genArr);
        this.excBuffer.SetData(this.excArr);
        // Rebinding is needed because the Set*Capacity calls above may have replaced the buffers.
        this.connMaterial.SetBuffer("_Buffer", this.connBuffer);
        this.connMaterial2.SetBuffer("_Buffer", this.connBuffer);
        this.nodeMaterial.SetBuffer("_Buffer", this.nodeBuffer);
        this.consumerMaterial.SetBuffer("_Buffer", this.consumerBuffer);
        this.genMaterial.SetBuffer("_Buffer", this.genBuffer);
        this.excMaterial.SetBuffer("_Buffer", this.excBuffer);
    }

    /// <summary>
    /// Rebuilds only the consumer array, resizing it to the pool if needed, then uploads and
    /// rebinds every buffer just as RefreshPowerNodes does.
    /// </summary>
    public void RefreshPowerConsumers()
    {
        PowerConsumerComponent[] consumerPool = this.powerSystem.consumerPool;
        this.consumerCursor = this.powerSystem.consumerCursor;
        if (this.consumerCapacity != consumerPool.Length) this.SetConsumerCapacity(consumerPool.Length);
        for (int i = 1; i < this.consumerCursor; i++)
        {
            if (consumerPool[i].id == i)
            {
                this.consumerArr[i].netId = (uint)consumerPool[i].networkId;
                this.consumerArr[i].x = consumerPool[i].plugPos.x;
                this.consumerArr[i].y = consumerPool[i].plugPos.y;
                this.consumerArr[i].z = consumerPool[i].plugPos.z;
                this.consumerArr[i].r = 0.4f;
            }
            else
            {
                this.consumerArr[i].netId = 0U;
                this.consumerArr[i].x = 0f;
                this.consumerArr[i].y = 0f;
                this.consumerArr[i].z = 0f;
                this.consumerArr[i].r = 0f;
            }
        }
        this.connBuffer.SetData<PowerConnRD>(this.connArr);
        this.nodeBuffer.SetData(this.nodeArr);
        this.consumerBuffer.SetData(this.consumerArr);
        this.genBuffer.SetData(this.genArr);
        this.excBuffer.SetData(this.excArr);
        this.connMaterial.SetBuffer("_Buffer", this.connBuffer);
        this.connMaterial2.SetBuffer("_Buffer", this.connBuffer);
        this.nodeMaterial.SetBuffer("_Buffer", this.nodeBuffer);
        this.consumerMaterial.SetBuffer("_Buffer", this.consumerBuffer);
        this.genMaterial.SetBuffer("_Buffer", this.genBuffer);
        this.excMaterial.SetBuffer("_Buffer", this.excBuffer);
    }

    /// <summary>
    /// Refreshes only the generator radii and uploads them; positions and network ids stay from the
    /// last RefreshPowerNodes. In this path a fuelled generator shows while capacityCurrentTick is
    /// above 30, not by currentStrength.
    /// </summary>
    private void UpdateGenerators()
    {
        PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
        for (int i = 1; i < this.genCursor; i++)
        {
            if (genPool[i].id == i)
            {
                if (genPool[i].fuelMask == 0)
                {
                    this.genArr[i].r = (genPool[i].capacityCurrentTick > 0L) ? 0.6f : 0f;
                }
                else
                {
                    this.genArr[i].r = (genPool[i].capacityCurrentTick > 30L) ? 0.6f : 0f;
                }
            }
            else
            {
                this.genArr[i].r = 0f;
            }
        }
        this.genBuffer.SetData(this.genArr);
    }

    /// <summary>
    /// Refreshes only the exchanger radii, with the same state rules as RefreshPowerNodes, and
    /// uploads the array.
    /// </summary>
    private void UpdateExchangers()
    {
        PowerExchangerComponent[] excPool = this.powerSystem.excPool;
        for (int i = 1; i < this.excCursor; i++)
        {
            if (excPool[i].id == i)
            {
                if (excPool[i].state == -1f)
                {
                    this.excArr[i].r = (excPool[i].currPoolEnergy > 0L) ? 0.6f : 0f;
                }
                else if (excPool[i].state == 1f)
                {
                    this.excArr[i].r = ((excPool[i].currPoolEnergy < excPool[i].maxPoolEnergy) ? 0.6f : 0f);
                }
                else
                {
                    this.excArr[i].r = 0f;
                }
            }
            else
            {
                this.excArr[i].r = 0f;
            }
        }
        this.excBuffer.SetData(this.excArr);
    }

    /// <summary>
    /// Works over genCursor, excCursor and the arrays set by the last RefreshPowerNodes.
    /// </summary>
    public void Update()
    {
        this.UpdateGenerators();
        this.UpdateExchangers();
    }

    /// <summary>
    /// Draws every line with the first line material. The network values are refreshed first so the
    /// shader sees current values.
    /// </summary>
    public void DrawArcs()
    {
        int capacityNew = this.powerSystem.networkServes.Length;
        if (this.networkCapacity < capacityNew)
        {
            SetNetworkCapacity(capacityNew);
        }
        // The copy length is the source length; the capacity check above makes sure networkPowers
        // is at least that long.
        Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
        this.networkBuffer.SetData(this.networkPowers);
        if (this.connArr.Count > 0)
        {
            this.connMaterial.SetBuffer("_Buffer", this.connBuffer);
            this.connMaterial.SetBuffer("_Powers", this.networkBuffer);
            this.connMaterial.SetPass(0);
            // Four vertices per line, one quad each, in a single procedural draw.
            Graphics.DrawProcedural(MeshTopology.Quads, this.connArr.Count * 4, 1);
        }
    }

    /// <summary>
    /// Same as DrawArcs, but drawn with the second line material.
    /// </summary>
    public void DrawConnections()
    {
        int capacityNew = this.powerSystem.networkServes.Length;
        if (this.networkCapacity < capacityNew)
        {
            SetNetworkCapacity(capacityNew);
        }
        Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
        this.networkBuffer.SetData(this.networkPowers);
        if (this.connArr.Count > 0)
        {
            this.connMaterial2.SetBuffer("_Buffer", this.connBuffer);
            this.connMaterial2.SetBuffer("_Powers", this.networkBuffer);
            this.connMaterial2.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Quads, this.connArr.Count * 4, 1);
        }
    }

    /// <summary>
    /// Draws node, generator and exchanger disks in three separate passes. _Buffer is bound for all
    /// three even when a pass is skipped.
    /// </summary>
    public void DrawDisks()
    {
        int capacityNew = this.powerSystem.networkServes.Length;
        if (this.networkCapacity < capacityNew)
        {
            SetNetworkCapacity(capacityNew);
        }
        Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
        this.networkBuffer.SetData(this.networkPowers);
        this.nodeMaterial.SetBuffer("_Buffer", this.nodeBuffer);
        this.genMaterial.SetBuffer("_Buffer", this.genBuffer);
        this.excMaterial.SetBuffer("_Buffer", this.excBuffer);
        // A cursor of 1 means only the unused slot 0 exists. The draw covers cursor quads,
        // including slot 0 and dead slots, which carry radius 0.
        if (this.nodeCursor > 1)
        {
            this.nodeMaterial.SetBuffer("_Powers", this.networkBuffer);
            this.nodeMaterial.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Quads, this.nodeCursor * 4, 1);
        }
        if (this.genCursor > 1)
        {
            this.genMaterial.SetBuffer("_Powers", this.networkBuffer);
            this.genMaterial.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Quads, this.genCursor * 4, 1);
        }
        if (this.excCursor > 1)
        {
            this.excMaterial.SetBuffer("_Powers", this.networkBuffer);
            this.excMaterial.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Quads, this.excCursor * 4, 1);
        }
    }
    /// <summary>
    /// Draws consumer disks like DrawDisks, one quad per slot below consumerCursor.
    /// </summary>
    public void DrawConsumers()
    {
        int capacityNew = this.powerSystem.networkServes.Length;
        if (this.networkCapacity < capacityNew)
        {
            SetNetworkCapacity(capacityNew);
        }
        Array.Copy(this.powerSystem.networkServes, this.networkPowers, this.powerSystem.networkServes.Length);
        this.networkBuffer.SetData(this.networkPowers);
        if (this.consumerCursor > 1)
        {
            this.consumerMaterial.SetBuffer("_Buffer", this.consumerBuffer);
            this.consumerMaterial.SetBuffer("_Powers", this.networkBuffer);
            this.consumerMaterial.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Quads, this.consumerCursor * 4, 1);
        }
    }
}
