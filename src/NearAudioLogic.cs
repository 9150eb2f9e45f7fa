/*
 * Keeps live AudioSources from AudioPool for the sound emitters near the listener on one planet,
 * and answers area queries over the same spatial data. The planet's audio data is split into
 * chunks indexed by PlanetAudio.HashAuBlock; nearby chunks are found by sampling positions on a
 * grid in the local tangent plane and collecting their distinct hashes into a shared scratch list.
 * The listener pass creates or re-marks an AudioObject for every emitter in range, keyed by chunk
 * and slot. GameTick clears every live flag and Update re-marks from the listener position, then
 * frees whatever was not re-marked, so a source survives only while its emitter stays in range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class NearAudioLogic
{
    /// <summary>
    /// Same array object as planet.audio.auChunks and only read here; each entry holds an audioPool
    /// array and a cursor bounding its used slots.
    /// </summary>
    private AudioContainer[] auChunks;

    /// <summary>
    /// Scratch list of distinct chunk hashes, refilled from index 0 by the listener pass and by
    /// every area query, so each call overwrites the previous set.
    /// </summary>
    private int[] activeAuHashes;

    /// <summary>
    /// Number of valid entries in activeAuHashes; MarkActivePos appends at this index.
    /// </summary>
    private int activeAuHashCount;

    /// <summary>
    /// Keyed by the packed chunk-and-slot id built in UpdateListenerPosNear; each value holds one
    /// AudioSource from AudioPool until it is deleted or Free runs.
    /// </summary>
    public Dictionary<int, AudioObject> audioObjs;

    public PlanetData planet { get; private set; }

    /// <summary>
    /// Must run before any other member: it allocates the scratch list and the dictionary that the
    /// other methods dereference.
    /// </summary>
    public void Init(PlanetData _planet)
    {
        this.planet = _planet;
        this.auChunks = this.planet.audio.auChunks;
        // 601 slots: a listener pass marks at most 34 positions and an area query at most 18, so
        // the deduplicated count stays far below this.
        this.activeAuHashes = new int[601];
        this.activeAuHashCount = 0;
        this.audioObjs = new Dictionary<int, AudioObject>();
    }

    /// <summary>
    /// Returns every held AudioSource to AudioPool and drops the dictionary; Init must run again
    /// before the object is used.
    /// </summary>
    public void Free()
    {
        this.activeAuHashes = null;
        this.activeAuHashCount = 0;
        foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
        {
            if (keyValuePair.Value != null && keyValuePair.Value.ausrc != null)
            {
                AudioPool.PutAudio(keyValuePair.Value.ausrc);
            }
        }
        this.audioObjs.Clear();
        this.audioObjs = null;
    }

    /// <summary>
    /// Full rebuild: clearing every live flag and then deleting releases all sources, after which
    /// the listener pass takes fresh ones for whatever is still in range.
    /// </summary>
    public void RefreshAudiosOnArrayChange()
    {
        this.RefreshAudiosLive();
        this.DeleteDeadAudios();
        this.UpdateListenerPosNear();
    }

    /// <summary>
    /// Marks every object dead; only a later listener pass can mark it live again before
    /// DeleteDeadAudios frees it.
    /// </summary>
    private void RefreshAudiosLive()
    {
        foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
        {
            keyValuePair.Value.live = false;
        }
    }

    private void DeleteDeadAudios()
    {
        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        this._delList.Clear();
        foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
        {
            if (!keyValuePair.Value.live)
            {
                this._delList.Add(keyValuePair.Key);
            }
        }
        foreach (int key in this._delList)
        {
            AudioPool.PutAudio(this.audioObjs[key].ausrc);
            // Nulled before removal so the object no longer refers to a source already back in the
            // pool.
            this.audioObjs[key].ausrc = null;
            this.audioObjs.Remove(key);
        }
        this._delList.Clear();
    }

    /// <summary>
    /// Linear scan over all held objects. Returns 0 when nothing matches, which never clashes with
    /// a real id because slot indices start at 1.
    /// </summary>
    public int FindAudioId(AudioSource ausrc)
    {
        foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
        {
            if (keyValuePair.Value.ausrc == ausrc)
            {
                return keyValuePair.Value.id;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same scan as FindAudioId but returns the object itself, or null when the source is not held.
    /// </summary>
    public AudioObject FindAudioObject(AudioSource ausrc)
    {
        foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
        {
            if (keyValuePair.Value.ausrc == ausrc)
            {
                return keyValuePair.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Appends the chunk hash for a world position unless HashAuBlock returns -1 or the hash is
    /// already listed; the duplicate check is a linear scan over the short list.
    /// </summary>
    private void MarkActivePos(Vector3 pos)
    {
        int hash = PlanetAudio.HashAuBlock(pos);
        if (hash == -1)
        {
            return;
        }
        for (int i = 0; i < this.activeAuHashCount; i++)
        {
            if (this.activeAuHashes[i] == hash)
            {
                return;
            }
        }
        this.activeAuHashes[this.activeAuHashCount++] = hash;
    }

    /// <summary>
    /// Same append-if-new as the position overload, for a hash known in advance.
    /// </summary>
    private void MarkActivePos(int hash)
    {
        if (hash == -1)
        {
            return;
        }
        for (int i = 0; i < this.activeAuHashCount; i++)
        {
            if (this.activeAuHashes[i] == hash)
            {
                return;
            }
        }
        this.activeAuHashes[this.activeAuHashCount++] = hash;
    }

    /// <summary>
    /// Clears every live flag once per game tick; Update then keeps only the objects its listener
    /// pass re-marks.
    /// </summary>
    public void GameTick()
    {
        this.RefreshAudiosLive();
    }

    /// <summary>
    /// The listener pass has to run before deletion so emitters still in range are re-marked first.
    /// When this planet is not the local one no pass runs, so after any GameTick every source is
    /// freed here.
    /// </summary>
    public void Update()
    {
        if (GameMain.localPlanet == this.planet)
        {
            this.UpdateListenerPosNear();
        }
        this.DeleteDeadAudios();
    }

    private void UpdateListenerPosNear()
    {
        Vector3 position = VFListener.listenerTransform.position;
        // Treats the direction from the origin to the listener as up and builds a right and
        // forward pair in the plane tangent to it.
        Vector3 up = position.normalized;
        Vector3 right = Vector3.Cross(up, Vector3.up).normalized;
        Vector3 forward;
        // When up is nearly parallel to world up the cross product is near zero, and Unity's
        // normalized returns a zero vector for very small lengths, so world right and forward are
        // used instead.
        if (right.sqrMagnitude < 0.25f)
        {
            right = Vector3.right;
            forward = Vector3.forward;
        }
        else
        {
            forward = Vector3.Cross(right, up).normalized;
        }
        // Sample offsets at 12, 24, 36 and 48 units along each axis.
        Vector3 forward1 = forward * 12f;
        Vector3 right1 = right * 12f;
        Vector3 forward2 = forward1 * 2f;
        Vector3 right2 = right1 * 2f;
        Vector3 forward3 = forward1 * 3f;
        Vector3 right3 = right1 * 3f;
        Vector3 forward4 = forward1 * 4f;
        Vector3 right4 = right1 * 4f;
        // Resets the shared list, then marks the listener position plus the four axis and four
        // diagonal points on each of four rings, 33 positions, and finally chunk 600
        // unconditionally.
        this.activeAuHashCount = 0;
        this.MarkActivePos(position);
        this.MarkActivePos(position + right1);
        this.MarkActivePos(position - right1);
        this.MarkActivePos(position + forward1);
        this.MarkActivePos(position - forward1);
        this.MarkActivePos(position + right1 + forward1);
        this.MarkActivePos(position - right1 + forward1);
        this.MarkActivePos(position + right1 - forward1);
        this.MarkActivePos(position - right1 - forward1);
        this.MarkActivePos(position + right2);
        this.MarkActivePos(position - right2);
        this.MarkActivePos(position + forward2);
        this.MarkActivePos(position - forward2);
        this.MarkActivePos(position + right2 + forward2);
        this.MarkActivePos(position - right2 + forward2);
        this.MarkActivePos(position + right2 - forward2);
        this.MarkActivePos(position - right2 - forward2);
        this.MarkActivePos(position + right3);
        this.MarkActivePos(position - right3);
        this.MarkActivePos(position + forward3);
        this.MarkActivePos(position - forward3);
        this.MarkActivePos(position + right3 + forward3);
        this.MarkActivePos(position - right3 + forward3);
        this.MarkActivePos(position + right3 - forward3);
        this.MarkActivePos(position - right3 - forward3);
        this.MarkActivePos(position + right4);
        this.MarkActivePos(position - right4);
        this.MarkActivePos(position + forward4);
        this.MarkActivePos(position - forward4);
        this.MarkActivePos(position + right4 + forward4);
        this.MarkActivePos(position - right4 + forward4);
        this.MarkActivePos(position + right4 - forward4);
        this.MarkActivePos(position - right4 - forward4);
        this.MarkActivePos(600);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int hash = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[hash].audioPool;
                int cursor = this.auChunks[hash].cursor;
                for (int j = 1; j < cursor; j++)
                {
                    // Slots with idType 0 are skipped. The test compares squared distances, so it
                    // passes when the distance is at most radius1 * 0.1: radius1 200 keeps an
                    // emitter within 20 units.
                    if (audioPool[j].idType != 0 && (audioPool[j].pos - position).sqrMagnitude <= audioPool[j].radius1 * audioPool[j].radius1 * 0.01f)
                    {
                        // Packs the chunk hash above bit 20 and the slot below it: hash 5, slot 3
                        // gives 5 * 1048576 + 3 = 5242883. Ids stay distinct while slot indices
                        // remain below 1048576.
                        int audioId = hash << 20 | j;
                        // Existing objects are only re-marked so they keep their source; new ones
                        // take a source from AudioPool in the AudioObject constructor.
                        if (this.audioObjs.ContainsKey(audioId))
                        {
                            this.audioObjs[audioId].live = true;
                        }
                        else
                        {
                            this.audioObjs[audioId] = new AudioObject(audioId, audioPool[j]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills entityIds with the objId of every entity emitter within areaRadius plus one tenth of
    /// its radius1 of center, and returns how many were written. The array is cleared first and
    /// must hold every match, since a write past its end throws IndexOutOfRangeException. Uses and
    /// overwrites the shared hash list.
    /// </summary>
    public int GetEntitiesInAreaNonAlloc(Vector3 center, float areaRadius, int[] entityIds)
    {
        if (entityIds == null)
        {
            return 0;
        }
        int count = 0;
        Array.Clear(entityIds, 0, entityIds.Length);
        Vector3 up = center.normalized;
        Vector3 right = Vector3.Cross(up, Vector3.up).normalized;
        Vector3 forward;
        if (right.sqrMagnitude < 0.25f)
        {
            right = Vector3.right;
            forward = Vector3.forward;
        }
        else
        {
            forward = Vector3.Cross(right, up).normalized;
        }
        // The grid step grows with the query: areaRadius 10 gives a step of 35, so samples reach
        // 70 units along each axis and diagonal from center.
        right *= areaRadius + 25f;
        forward *= areaRadius + 25f;
        Vector3 right2 = right * 2f;
        Vector3 forward2 = forward * 2f;
        // Center plus one and two steps along each axis and diagonal, 17 positions, then chunk
        // 600.
        this.activeAuHashCount = 0;
        this.MarkActivePos(center);
        this.MarkActivePos(center + right);
        this.MarkActivePos(center - right);
        this.MarkActivePos(center + forward);
        this.MarkActivePos(center - forward);
        this.MarkActivePos(center + right + forward);
        this.MarkActivePos(center - right + forward);
        this.MarkActivePos(center + right - forward);
        this.MarkActivePos(center - right - forward);
        this.MarkActivePos(center + right2);
        this.MarkActivePos(center - right2);
        this.MarkActivePos(center + forward2);
        this.MarkActivePos(center - forward2);
        this.MarkActivePos(center + right2 + forward2);
        this.MarkActivePos(center - right2 + forward2);
        this.MarkActivePos(center + right2 - forward2);
        this.MarkActivePos(center - right2 - forward2);
        this.MarkActivePos(600);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int hash = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[hash].audioPool;
                int cursor = this.auChunks[hash].cursor;
                for (int j = 1; j < cursor; j++)
                {
                    if (audioPool[j].idType != 0 && audioPool[j].objType == EObjectType.Entity)
                    {
                        // An emitter counts when its own reach, one tenth of radius1, touches the
                        // query circle: areaRadius 10 and radius1 30 give a range of 13.
                        float range = areaRadius + audioPool[j].radius1 * 0.1f;
                        if ((audioPool[j].pos - center).sqrMagnitude <= range * range)
                        {
                            entityIds[count++] = audioPool[j].objId;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Same search as GetEntitiesInAreaNonAlloc, filtered to vegetable emitters and sampling only
    /// the 17 grid positions.
    /// </summary>
    public int GetVegetablesInAreaNonAlloc(Vector3 center, float areaRadius, int[] vegeIds)
    {
        if (vegeIds == null)
        {
            return 0;
        }
        int count = 0;
        Array.Clear(vegeIds, 0, vegeIds.Length);
        Vector3 up = center.normalized;
        Vector3 right = Vector3.Cross(up, Vector3.up).normalized;
        Vector3 forward;
        if (right.sqrMagnitude < 0.25f)
        {
            right = Vector3.right;
            forward = Vector3.forward;
        }
        else
        {
            forward = Vector3.Cross(right, up).normalized;
        }
        right *= areaRadius + 25f;
        forward *= areaRadius + 25f;
        Vector3 right2 = right * 2f;
        Vector3 forward2 = forward * 2f;
        this.activeAuHashCount = 0;
        this.MarkActivePos(center);
        this.MarkActivePos(center + right);
        this.MarkActivePos(center - right);
        this.MarkActivePos(center + forward);
        this.MarkActivePos(center - forward);
        this.MarkActivePos(center + right + forward);
        this.MarkActivePos(center - right + forward);
        this.MarkActivePos(center + right - forward);
        this.MarkActivePos(center - right - forward);
        this.MarkActivePos(center + right2);
        this.MarkActivePos(center - right2);
        this.MarkActivePos(center + forward2);
        this.MarkActivePos(center - forward2);
        this.MarkActivePos(center + right2 + forward2);
        this.MarkActivePos(center - right2 + forward2);
        this.MarkActivePos(center + right2 - forward2);
        this.MarkActivePos(center - right2 - forward2);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int hash = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[hash].audioPool;
                int cursor = this.auChunks[hash].cursor;
                for (int j = 1; j < cursor; j++)
                {
                    if (audioPool[j].idType != 0 && audioPool[j].objType == EObjectType.Vegetable)
                    {
                        float range = areaRadius + audioPool[j].radius1 * 0.1f;
                        if ((audioPool[j].pos - center).sqrMagnitude <= range * range)
                        {
                            vegeIds[count++] = audioPool[j].objId;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Same search as the entity query, filtered to vein emitters, over the 17 grid positions only.
    /// </summary>
    public int GetVeinsInAreaNonAlloc(Vector3 center, float areaRadius, int[] veinIds)
    {
        if (veinIds == null)
        {
            return 0;
        }
        int count = 0;
        Array.Clear(veinIds, 0, veinIds.Length);
        Vector3 up = center.normalized;
        Vector3 right = Vector3.Cross(up, Vector3.up).normalized;
        Vector3 forward;
        if (right.sqrMagnitude < 0.25f)
        {
            right = Vector3.right;
            forward = Vector3.forward;
        }
        else
        {
            forward = Vector3.Cross(right, up).normalized;
        }
        right *= areaRadius + 25f;
        forward *= areaRadius + 25f;
        Vector3 right2 = right * 2f;
        Vector3 forward2 = forward * 2f;
        this.activeAuHashCount = 0;
        this.MarkActivePos(center);
        this.MarkActivePos(center + right);
        this.MarkActivePos(center - right);
        this.MarkActivePos(center + forward);
        this.MarkActivePos(center - forward);
        this.MarkActivePos(center + right + forward);
        this.MarkActivePos(center - right + forward);
        this.MarkActivePos(center + right - forward);
        this.MarkActivePos(center - right - forward);
        this.MarkActivePos(center + right2);
        this.MarkActivePos(center - right2);
        this.MarkActivePos(center + forward2);
        this.MarkActivePos(center - forward2);
        this.MarkActivePos(center + right2 + forward2);
        this.MarkActivePos(center - right2 + forward2);
        this.MarkActivePos(center + right2 - forward2);
        this.MarkActivePos(center - right2 - forward2);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int hash = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[hash].audioPool;
                int cursor = this.auChunks[hash].cursor;
                for (int j = 1; j < cursor; j++)
                {
                    if (audioPool[j].idType != 0 && audioPool[j].objType == EObjectType.Vein)
                    {
                        float range = areaRadius + audioPool[j].radius1 * 0.1f;
                        if ((audioPool[j].pos - center).sqrMagnitude <= range * range)
                        {
                            veinIds[count++] = audioPool[j].objId;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Same search as the entity query, filtered to prebuild emitters, over the 17 grid positions
    /// only; ids are written as stored, without negation.
    /// </summary>
    public int GetPrebuildsInAreaNonAlloc(Vector3 center, float areaRadius, int[] prebuildIds)
    {
        if (prebuildIds == null)
        {
            return 0;
        }
        int count = 0;
        Array.Clear(prebuildIds, 0, prebuildIds.Length);
        Vector3 up = center.normalized;
        Vector3 right = Vector3.Cross(up, Vector3.up).normalized;
        Vector3 forward;
        if (right.sqrMagnitude < 0.25f)
        {
            right = Vector3.right;
            forward = Vector3.forward;
        }
        else
        {
            forward = Vector3.Cross(right, up).normalized;
        }
        right *= areaRadius + 25f;
        forward *= areaRadius + 25f;
        Vector3 right2 = right * 2f;
        Vector3 forward2 = forward * 2f;
        this.activeAuHashCount = 0;
        this.MarkActivePos(center);
        this.MarkActivePos(center + right);
        this.MarkActivePos(center - right);
        this.MarkActivePos(center + forward);
        this.MarkActivePos(center - forward);
        this.MarkActivePos(center + right + forward);
        this.MarkActivePos(center - right + forward);
        this.MarkActivePos(center + right - forward);
        this.MarkActivePos(center - right - forward);
        this.MarkActivePos(center + right2);
        this.MarkActivePos(center - right2);
        this.MarkActivePos(center + forward2);
        this.MarkActivePos(center - forward2);
        this.MarkActivePos(center + right2 + forward2);
        this.MarkActivePos(center - right2 + forward2);
        this.MarkActivePos(center + right2 - forward2);
        this.MarkActivePos(center - right2 - forward2);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int hash = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[hash].audioPool;
                int cursor = this.auChunks[hash].cursor;
                for (int j = 1; j < cursor; j++)
                {
                    if (audioPool[j].idType != 0 && audioPool[j].objType == EObjectType.Prebuild)
                    {
                        float range = areaRadius + audioPool[j].radius1 * 0.1f;
                        if ((audioPool[j].pos - center).sqrMagnitude <= range * range)
                        {
                            prebuildIds[count++] = audioPool[j].objId;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Collects entity and prebuild emitters into one array, sampling chunk 600 as the entity query
    /// does.
    /// </summary>
    public int GetBuildingsInAreaNonAlloc(Vector3 center, float areaRadius, int[] buildingIds)
    {
        if (buildingIds == null)
        {
            return 0;
        }
        int count = 0;
        Array.Clear(buildingIds, 0, buildingIds.Length);
        Vector3 up = center.normalized;
        Vector3 right = Vector3.Cross(up, Vector3.up).normalized;
        Vector3 forward;
        if (right.sqrMagnitude < 0.25f)
        {
            right = Vector3.right;
            forward = Vector3.forward;
        }
        else
        {
            forward = Vector3.Cross(right, up).normalized;
        }
        right *= areaRadius + 25f;
        forward *= areaRadius + 25f;
        Vector3 right2 = right * 2f;
        Vector3 forward2 = forward * 2f;
        this.activeAuHashCount = 0;
        this.MarkActivePos(center);
        this.MarkActivePos(center + right);
        this.MarkActivePos(center - right);
        this.MarkActivePos(center + forward);
        this.MarkActivePos(center - forward);
        this.MarkActivePos(center + right + forward);
        this.MarkActivePos(center - right + forward);
        this.MarkActivePos(center + right - forward);
        this.MarkActivePos(center - right - forward);
        this.MarkActivePos(center + right2);
        this.MarkActivePos(center - right2);
        this.MarkActivePos(center + forward2);
        this.MarkActivePos(center - forward2);
        this.MarkActivePos(center + right2 + forward2);
        this.MarkActivePos(center - right2 + forward2);
        this.MarkActivePos(center + right2 - forward2);
        this.MarkActivePos(center - right2 - forward2);
        this.MarkActivePos(600);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int hash = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[hash].audioPool;
                int cursor = this.auChunks[hash].cursor;
                for (int j = 1; j < cursor; j++)
                {
                    if (audioPool[j].idType != 0 && (audioPool[j].objType == EObjectType.Entity || audioPool[j].objType == EObjectType.Prebuild))
                    {
                        float range = areaRadius + audioPool[j].radius1 * 0.1f;
                        if ((audioPool[j].pos - center).sqrMagnitude <= range * range)
                        {
                            // Entities are written as positive ids and prebuilds as negated ids,
                            // the same sign convention FactoryAudio uses to index prebuildPool.
                            buildingIds[count++] = ((audioPool[j].objType == EObjectType.Entity) ? audioPool[j].objId : (-audioPool[j].objId));
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Reused by DeleteDeadAudios so the per-frame cleanup does not build a new list each call.
    /// </summary>
    private List<int> _delList = new List<int>(100);
}
