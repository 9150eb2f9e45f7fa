/*
 * Spawns hive astros and enemies at a marked pose through one-shot inspector flags. markPos stores
 * the player's pose, and createAstro registers an enemy-hive astro there, keeping its id in
 * newAstroId. createEnemy makes an enemy of newProtoId either in that astro's hive for space
 * protos, or in the local planet's factory otherwise.
 */
using UnityEngine;

public class TestEnemyGenerate : MonoBehaviour
{
    public VectorLF3 newPos;
    public Quaternion newRot;
    public int newProtoId;
    public int newAstroId;
    public float newAstroRadius = 4000f;
    public bool markPos;
    public bool createAstro;
    public bool createEnemy;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (!GameMain.isRunning || DSPGame.IsMenuDemo || GameMain.inOtherScene)
        {
            return;
        }
        GameData gameData = GameMain.data;
        if (markPos)
        {
            markPos = false;
            if (gameData.localPlanet != null)
            {
                // On a planet the stored pose is planet-local: the player's direction scaled to
                // 0.2 above the radius. In space it is the universe pose. The ground path expects
                // the first kind, the space path the second.
                this.newPos = GameMain.mainPlayer.position.normalized * (gameData.localPlanet.radius + 0.2f);
                newRot = GameMain.mainPlayer.transform.rotation;
            }
            else
            {
                this.newPos = GameMain.mainPlayer.uPosition;
                newRot = GameMain.mainPlayer.uRotation;
            }
        }
        if (createAstro)
        {
            createAstro = false;
            AstroData astroData = new AstroData
            {
                uPos = newPos,
                uRot = newRot,
                uRadius = newAstroRadius,
                type = EAstroType.EnemyHive,
                parentId = GameMain.localStar == null ? 0 : GameMain.localStar.astroId,
            };
            // The id is kept so a later createEnemy can place a space enemy relative to this
            // astro.
            int astroId = GameMain.spaceSector.NewAstroData(astroData);
            Debug.Log($"天体创建成功：id = {astroId}");
            newAstroId = astroId;
        }
        if (createEnemy)
        {
            createEnemy = false;
            EnemyProto proto = LDB.enemies.Select(newProtoId);
            if (proto != null)
            {
                if (proto.IsSpace)
                {
                    // The marked universe pose is converted into newAstroId's frame, and the enemy
                    // is created in the hive found by that same id.
                    GameMain.spaceSector.InverseTransformToAstro(this.newAstroId, newPos, newRot, out VectorLF3 newLocalPos, out Quaternion newLocalRot);
                    GameMain.spaceSector.CreateEnemyFinal(GameMain.spaceSector.GetHiveByAstroId(this.newAstroId), this.newProtoId, this.newAstroId, newLocalPos, newLocalRot);
                }
                else
                {
                    PlanetFactory pf = gameData.localPlanet.factory;
                    VectorLF3 newPos = this.newPos;
                    if (!proto.IsBuilding)
                    {
                        // Non-building ground enemies are raised 10 along the surface normal.
                        newPos += this.newPos.normalized * 10.0;
                    }
                    // Made with no base, then placed at the marked point and rehashed there.
                    int enemyId = pf.CreateEnemyFinal(this.newProtoId, 0, 0, 0);
                    ref EnemyData enemy = ref pf.enemyPool[enemyId];
                    enemy.pos = newPos;
                    enemy.rot = newRot;
                    // The hash address moves from its old value to the new position, in the
                    // dynamic or static hash system according to the enemy's dynamic flag.
                    enemy.hashAddress = (enemy.dynamic ? pf.hashSystemDynamic : pf.hashSystemStatic).UpdateObjectHashAddress(enemy.hashAddress, enemyId, (Vector3)newPos, EObjectType.Enemy);
                }
            }
        }
    }
}
