/*
 * Marks nearby dropped items as picked up each tick, in two independent passes over the trash
 * pool. An automatic pass runs whenever the player is alive within 80 units of the local planet's
 * surface, sweeping a small sphere around the player for filtered items. A manual pass runs while
 * picking is set and takes items inside a narrow cone around the cursor ray, within a radius that
 * grows with altitude. A picked item has its expire field set to 35, and both passes accept only
 * items with expire below zero, so an item is taken at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAction_Pick : PlayerAction
{
  public bool pickMode;
  public bool picking;
  public bool canPick;
  /// <summary>
  /// Per item id: value 1 opts an item into the automatic pass, and 0 excludes it from the manual
  /// pass unless shift is held.
  /// </summary>
  public Dictionary<int, int> pickFilters;

  public bool inPickMode => this.picking || this.pickMode;

  public override void Init(Player _player)
  {
    base.Init(_player);
    this.pickMode = false;
    this.picking = false;
    this.canPick = true;
    this.pickFilters = new Dictionary<int, int>();
  }

  public override void Free()
  {
    this.pickMode = false;
    this.picking = false;
    this.canPick = false;
    this.pickFilters.Clear();
    this.pickFilters = null;
    base.Free();
  }

  public override void GameTick(long timei)
  {
    float x = this.player.position.x;
    float y = this.player.position.y;
    float z = this.player.position.z;
    Camera main = GameCamera.main;
    TrashContainer container = this.controller.gameData.trashSystem.container;
    TrashObject[] trashObjPool = container.trashObjPool;
    TrashData[] trashDataPool = container.trashDataPool;
    int trashCursor = container.trashCursor;
    float num1 = 1000f;
    if (GameMain.localPlanet != null)
      num1 = this.player.position.magnitude - GameMain.localPlanet.realRadius;
    // Pick mode follows combat state each tick, then the checks below cancel it for fullscreen UI,
    // a dead player, UI hover or an item in hand.
    this.pickMode = this.player.combatState;
    if (VFInput.inFullscreenGUI || !this.player.isAlive)
    {
      this.player.combatState = false;
      this.pickMode = false;
      this.picking = false;
    }
    if (VFInput.onGUI || VFInput.onGUIOperate)
    {
      this.pickMode = false;
      this.picking = false;
    }
    if (this.player.inhandItemId > 0)
    {
      this.pickMode = false;
      this.picking = false;
    }
    // With canPick false, holding shift still lets both passes run.
    if (!this.canPick && !VFInput.shift)
      return;
    if (this.player.isAlive && GameMain.localPlanet != null && (double) num1 < 80.0)
    {
      bool flag = false;
      int num2 = 0;
      // Squared radius of 2500, so the automatic pass reaches 50 units.
      float num3 = 2500f;
      int astroId = GameMain.localPlanet.astroId;
      int steps = 30;
      // Each tick visits only indices congruent to timei mod 30, so the whole pool is covered once
      // every 30 ticks.
      for (int index = (int) (timei % (long) steps); index < trashCursor; index += steps)
      {
        num2 = (int) trashObjPool[index].item;
        // Only items resting on this planet qualify, and either carry id 1099 or have a filter
        // value of 1.
        if (num2 > 0 && trashObjPool[index].expire < (short) 0 && (int) trashDataPool[index].landPlanetId == astroId && (num2 == 1099 || this.pickFilters.ContainsKey(num2) && this.pickFilters[num2] == 1))
        {
          float num7 = trashObjPool[index].rPos.x - x;
          float num8 = num7 * num7;
          if ((double) num8 < (double) num3)
          {
            float num9 = trashObjPool[index].rPos.y - y;
            float num10 = num9 * num9;
            if ((double) num10 < (double) num3)
            {
              float num11 = trashObjPool[index].rPos.z - z;
              float num12 = num11 * num11;
              if ((double) num12 < (double) num3 && (double) num8 + (double) num10 + (double) num12 < (double) num3)
              {
                flag = true;
                trashObjPool[index].expire = (short) 35;
              }
            }
          }
        }
      }
      if (flag)
        VFAudio.Create("knock-1", this.player.transform, Vector3.zero, true, 3, -1, -1L);
    }
    if (this.picking)
    {
      bool flag = false;
      int num13 = 0;
      // Squared radius from altitude: radius is altitude/2 clamped to 70..500, for example 200
      // units up gives 100; with no local planet altitude is 1000, giving 500.
      float f = Mathf.Clamp(num1 * num1 * 0.25f, 4900f, 250000f);
      // Cosine of the cone half-angle, which is 0.043 of the camera field of view: 60 degrees
      // gives about 2.6 degrees.
      float num14 = Mathf.Cos(main.fieldOfView * 0.043f * ((float) Math.PI / 180f));
      Vector3 position = UIRoot.instance.uiGame.zScreen.cursorTrans.transform.position;
      Vector3 screenPoint = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(position);
      Ray ray = main.ScreenPointToRay(screenPoint);
      float x1 = ray.origin.x;
      float y1 = ray.origin.y;
      float z1 = ray.origin.z;
      float x2 = ray.direction.x;
      float y2 = ray.direction.y;
      float z2 = ray.direction.z;
      float num15 = x - x1;
      float num16 = y - y1;
      float num17 = z - z1;
      float num18 = 0.0f;
      float num19 = 0.0f;
      float num20 = 0.0f;
      float num21 = 0.0f;
      float num22 = 0.0f;
      float num23 = 0.0f;
      for (int index = 0; index < trashCursor; ++index)
      {
        num13 = (int) trashObjPool[index].item;
        if (num13 > 0 && trashObjPool[index].expire < (short) 0 && (!this.pickFilters.ContainsKey(num13) || this.pickFilters[num13] != 0 || VFInput.shift))
        {
          num18 = trashObjPool[index].rPos.x - x;
          num21 = num18 * num18;
          if ((double) num21 < (double) f)
          {
            num19 = trashObjPool[index].rPos.y - y;
            num22 = num19 * num19;
            if ((double) num22 < (double) f)
            {
              num20 = trashObjPool[index].rPos.z - z;
              num23 = num20 * num20;
              if ((double) num23 < (double) f && (double) num21 + (double) num22 + (double) num23 < (double) f)
              {
                // Adding the player-minus-origin offset turns the player-relative vector into one
                // from the ray origin.
                float num24 = num18 + num15;
                float num25 = num19 + num16;
                float num26 = num20 + num17;
                float f1 = (float) Math.Sqrt((double) num24 * (double) num24 + (double) num25 * (double) num25 + (double) num26 * (double) num26);
                // Ray directions are unit length, so dot > cos * length means the item lies inside
                // the cone around the cursor ray.
                if ((double) num24 * (double) x2 + (double) num25 * (double) y2 + (double) num26 * (double) z2 > (double) num14 * (double) f1)
                {
                  flag = true;
                  trashObjPool[index].expire = (short) 35;
                }
              }
            }
          }
        }
      }
      if (flag)
        VFAudio.Create("knock-1", this.player.transform, Vector3.zero, true, 3, -1, -1L);
      // The picking check always passes inside this block; the scenario is notified only when one
      // exists.
      if (!this.picking || GameMain.gameScenario == null)
        return;
      GameMain.gameScenario.NotifyOnTrashPicking();
    }
  }
}
