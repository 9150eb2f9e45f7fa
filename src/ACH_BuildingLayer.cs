/*
 * Unlocks once a building of one of five proto IDs is placed high enough in a stack to reach the
 * height in parameters[0]. The height is found by walking the connection in slot 14 from the new
 * entity.
 */
using UnityEngine;

public class ACH_BuildingLayer : AchievementDeterminator
{
    private int buildingLayer;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters != null && this.parameters.Length >= 1)
        {
            this.buildingLayer = (int)this.parameters[0];
            return true;
        }
        return false;
    }

    protected override void OnRegEvent()
    {
        this.achievementLogic.onBuild += this.OnBuild;
    }

    protected override void OnUnregEvent()
    {
        this.achievementLogic.onBuild -= this.OnBuild;
    }

    private void OnBuild(int planetId, int protoId, int entityId)
    {
        if (protoId == 2020 || protoId == 2101 || protoId == 2102 || protoId == 2106 || protoId == 2901)
        {
            // Height starts at 0, so an unresolved planet, factory or entity unlocks only when the
            // target is 0 or less.
            int num = 0;
            PlanetData planetData = this.gameData.galaxy.PlanetById(planetId);
            if (planetData != null && planetData.factory != null && entityId < planetData.factory.entityCursor && entityId > 0)
            {
                // The new entity counts as layer 1, and each further link adds one; two links give
                // a height of 3.
                num = 1;
                bool flag;
                int num2;
                int num3;
                planetData.factory.ReadObjectConn(entityId, 14, out flag, out num2, out num3);
                // Caps the walk at 30 further links, so the height never exceeds 31 and a looping
                // chain cannot run forever.
                int num4 = 30;
                while (num2 != 0 && num4 > 0)
                {
                    num++;
                    num4--;
                    planetData.factory.ReadObjectConn(num2, 14, out flag, out num2, out num3);
                }
            }
            if (num >= this.buildingLayer)
            {
                this.Unlock();
                this.Free();
            }
        }
    }
}
