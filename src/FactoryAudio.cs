/*
 * Plays positional build, dismantle and destroy sounds for one planet's factory by hooking the
 * factory's onBuild, beforeDismantle and beforeKill events. Init subscribes and Free unsubscribes,
 * so they are meant to be called in pairs while planet and planet.factory are set. Each handler
 * picks a small, medium or large clip from the entity's belt or inserter id and its build collider
 * size, and plays it at the entity position. A per-frame counter, reset in Update, caps playback
 * at three sounds per frame across all three handlers.
 */
using UnityEngine;


public class FactoryAudio : MonoBehaviour
{
    /// <summary>
    /// True only while this planet is the local planet with its factory loaded and the game running
    /// outside the menu demo; every handler returns early otherwise, so no sound plays for remote
    /// or unloaded planets.
    /// </summary>
    public bool onPlanet
    {
        get
        {
            return this.planet != null && GameMain.localPlanet == this.planet && this.planet.factoryLoaded && GameMain.isRunning && !GameMain.instance.isMenuDemo;
        }
    }

    public void Init()
    {
        Assert.NotNull(this.planet.factory);
        if (this.planet.factory != null)
        {
            this.planet.factory.onBuild += this.OnEntityBuild;
            this.planet.factory.beforeDismantle += this.OnEntityDismantle;
            this.planet.factory.beforeKill += this.OnEntityKill;
        }
    }

    /// <summary>
    /// Removes exactly the three handlers Init added; without it the factory keeps delegates
    /// pointing at this component.
    /// </summary>
    public void Free()
    {
        Assert.NotNull(this.planet.factory);
        if (this.planet.factory != null)
        {
            this.planet.factory.onBuild -= this.OnEntityBuild;
            this.planet.factory.beforeDismantle -= this.OnEntityDismantle;
            this.planet.factory.beforeKill -= this.OnEntityKill;
        }
    }

    /// <summary>
    /// Unity calls Update once per frame, so this reset turns frameAudioCount into a per-frame
    /// budget shared by the build, dismantle and kill handlers.
    /// </summary>
    private void Update()
    {
        this.frameAudioCount = 0;
    }

    private void OnEntityBuild(int objId)
    {
        if (!this.onPlanet || this.planet.physics == null)
        {
            return;
        }
        // Zero and negative ids are ignored here, so no build sound plays for a prebuild.
        if (objId <= 0)
        {
            return;
        }
        EntityData entityData = this.planet.factory.entityPool[objId];
        ItemProto itemProto = LDB.items.Select(entityData.protoId);
        // With no item prototype the collider stays default, its ext is zero and the size test
        // below fails, so the medium clip plays.
        ColliderData buildCollider = default(ColliderData);
        if (itemProto != null)
        {
            buildCollider = itemProto.prefabDesc.buildCollider;
        }
        // Budget check: the fourth and later events in the same frame stay silent.
        if (this.frameAudioCount >= 3)
        {
            return;
        }
        if (entityData.beltId > 0)
        {
            VFAudio.Create("build-small", null, entityData.pos, true, 5, -1, -1L);
        }
        else if (entityData.inserterId > 0)
        {
            VFAudio.Create("build-small", null, entityData.pos, true, 5, -1, -1L);
        }
        else if (buildCollider.ext.x + buildCollider.ext.z > 3.3f)
        {
            VFAudio.Create("build-large", null, entityData.pos, true, 5, -1, -1L);
        }
        else
        {
            VFAudio.Create("build-medium", null, entityData.pos, true, 5, -1, -1L);
        }
        this.frameAudioCount++;
    }

    private void OnEntityDismantle(int objId)
    {
        if (!this.onPlanet || this.planet.physics == null)
        {
            return;
        }
        if (objId > 0)
        {
            EntityData entityData = this.planet.factory.entityPool[objId];
            ItemProto itemProto = LDB.items.Select(entityData.protoId);
            ColliderData buildCollider = default(ColliderData);
            if (itemProto != null)
            {
                buildCollider = itemProto.prefabDesc.buildCollider;
            }
            if (this.frameAudioCount >= 3)
            {
                return;
            }
            if (entityData.beltId > 0)
            {
                VFAudio.Create("demolish-small", null, entityData.pos, true, 5, -1, -1L);
            }
            else if (entityData.inserterId > 0)
            {
                VFAudio.Create("demolish-small", null, entityData.pos, true, 5, -1, -1L);
            }
            else if (buildCollider.ext.x + buildCollider.ext.z > 3.3f)
            {
                VFAudio.Create("demolish-large", null, entityData.pos, true, 5, -1, -1L);
            }
            else
            {
                VFAudio.Create("demolish-large", null, entityData.pos, true, 5, -1, -1L);
            }
            this.frameAudioCount++;
            return;
        }
        // A negative id refers to a prebuild: its position comes from prebuildPool at the negated
        // index, so id -7 reads slot 7.
        if (objId < 0 && this.frameAudioCount < 3)
        {
            VFAudio.Create("demolish-small", null, this.planet.factory.prebuildPool[-objId].pos, true, 0, -1, -1L);
            this.frameAudioCount++;
        }
    }

    private void OnEntityKill(int objId)
    {
        if (!this.onPlanet || this.planet.physics == null)
        {
            return;
        }
        if (objId > 0)
        {
            EntityData entityData = this.planet.factory.entityPool[objId];
            ItemProto itemProto = LDB.items.Select(entityData.protoId);
            ColliderData buildCollider = default(ColliderData);
            if (itemProto != null)
            {
                buildCollider = itemProto.prefabDesc.buildCollider;
            }
            if (this.frameAudioCount >= 3)
            {
                return;
            }
            if (entityData.beltId > 0)
            {
                VFAudio.Create("destroy-small", null, entityData.pos, true, 5, -1, -1L);
            }
            else if (entityData.inserterId > 0)
            {
                VFAudio.Create("destroy-small", null, entityData.pos, true, 5, -1, -1L);
            }
            else if (buildCollider.ext.x + buildCollider.ext.z > 3.3f)
            {
                VFAudio.Create("destroy-large", null, entityData.pos, true, 5, -1, -1L);
            }
            else
            {
                VFAudio.Create("destroy-large", null, entityData.pos, true, 5, -1, -1L);
            }
            this.frameAudioCount++;
            return;
        }
        // Same prebuild convention as dismantle: the negated id indexes prebuildPool, and the
        // shared three-per-frame budget still applies.
        if (objId < 0 && this.frameAudioCount < 3)
        {
            VFAudio.Create("destroy-small", null, this.planet.factory.prebuildPool[-objId].pos, true, 0, -1, -1L);
            this.frameAudioCount++;
        }
    }

    /// <summary>
    /// Set before Init; the handlers read its factory, physics and entityPool.
    /// </summary>
    public PlanetData planet;

    /// <summary>
    /// Sounds played since the last Update; every handler compares it with 3 before playing and
    /// increments it afterwards.
    /// </summary>
    private int frameAudioCount;
}
