/*
 * Recomputes the expected mining cost rate and mining speed scale from researched tech levels. It
 * raises abnormality 1 when the recorded values beat those expectations by more than a tolerance.
 * It starts from the free-mode config values and applies each completed level of techs 3601 to
 * 3606 in ID order.
 */
using UnityEngine;

public class ABN_VeinsUtil : ABN_UpgradeTechValue
{
    public override void CheckValue()
    {
        float num = Configs.freeMode.miningCostRate;
        float num2 = Configs.freeMode.miningSpeedScale;
        for (int i = 3601; i <= 3606; i++)
        {
            if (this.history.techStates.ContainsKey(i))
            {
                TechProto techProto = LDB.techs.Select(i);
                // Counts the completed levels of this tech. For example, curLevel 3, Level 2 and
                // unlocked give 3 - 2 + 1 = 2.
                int num3 = this.history.techStates[i].curLevel - techProto.Level + (this.history.techStates[i].unlocked ? 1 : 0);
                // A tech with zero completed levels ends the scan, so the higher IDs are not
                // applied.
                if (num3 == 0)
                {
                    break;
                }
                for (int j = 0; j < num3; j++)
                {
                    num *= (float)techProto.UnlockValues[0];
                    num2 += (float)techProto.UnlockValues[1];
                }
            }
        }
        // The cost rate may sit up to 3% below expected before this trips: an expected 0.8 trips
        // only below 0.7759. The speed scale may exceed expected by up to 0.05. The four values
        // are reported scaled by 1000 as longs, so 0.8 becomes 800.
        if(this.history.miningCostRate < 0.97 * num - 0.0001 || this.history.miningSpeedScale > num2 + 0.05)
        {
            this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
            {
                (long)(double)(this.history.miningCostRate * 1000f),
                (long)(double)(num * 1000f),
                (long)(double)(this.history.miningSpeedScale * 1000f),
                (long)(double)(num2 * 1000f)
            });
        }
    }
}
