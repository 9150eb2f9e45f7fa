/*
 * Adds no behavior; moon messages use the base orbital tick and rotation.
 */
using UnityEngine;

public class CM_MoonLogic : CosmicMessageLogic
{
}
