/*
 * Simulates one piece of armor knocked off the player's mecha, from the moment it is thrown until
 * it flies back onto the model. Position is held twice: as double-precision universe values (uPos,
 * uVel) and as the Unity transform. On a planet the rigidbody moves the object and uPos is read
 * back from it; in space UpdatePhysic integrates uPos itself, and SyncTrans writes it to the
 * transform. OnLocalAstroChange, subscribed in Start, converts between the two modes when the
 * player lands or leaves, and PrepareRespawn followed by RespawnLogic with a rising tick returns
 * the piece to its bone or part.
 */
using UnityEngine;

public class ArmorWreckage : MonoBehaviour
{
	public Rigidbody rigid;
    public BoxCollider bc;
    public Vector3 initPos;
    public Vector3 initVel;
    public Vector3 wCenter;
    public ParticleSystem effect;
    public Material[] mats;

    public bool inSpace;

    public StarData nearStar;
    public VectorLF3 uPos;
    public VectorLF3 uVel;
    public int armorId;
    public bool isPart;
    
    private Transform trans;

    /// <summary>
    /// Matches the longest RespawnLogic path: 60 ticks to the mid pose, up to 60 ticks of stagger
    /// delay, then 60 ticks to the end pose.
    /// </summary>
    public const int RESPAWN_TIME = 180;
    private Pose respawnStartPose;
    private Pose respawnMidPose;
    private Pose respawnEndPose;

    /// <summary>
    /// Whether the player was on a planet at the last check, so OnLocalAstroChange can tell landing
    /// from leaving.
    /// </summary>
    private bool _hasLocalPlanet;
    
    void Awake()
    {
    	trans = transform;
        gameObject.layer = 8;
        rigid = gameObject.AddComponent<Rigidbody>();
        rigid.mass = 200f;
    	// World-space centre of the child mesh bounds; it becomes the centre of mass and the
    	// collider centre, and Start uses it to push the piece away from the blast centre.
    	wCenter = gameObject.GetComponentInChildren<MeshRenderer>().bounds.center;
    	Vector3 centerOfMass = base.transform.InverseTransformPoint(wCenter);
    	bc = gameObject.AddComponent<BoxCollider>();
    	bc.center = centerOfMass;
    	MeshFilter meshFilter = gameObject.GetComponentInChildren<MeshFilter>();
    	Vector3 lossyScale = meshFilter.transform.localScale;
    	// Extents are half sizes, so the box is 0.7 of the mesh bounds. Right-handed bones carry a
    	// negative x scale from BoneArmorModel.SetArmorObject, hence the Abs on x.
    	bc.size = Vector3.Scale(meshFilter.sharedMesh.bounds.extents * 1.4f, new Vector3(System.Math.Abs(lossyScale.x), lossyScale.y, lossyScale.z));
    	rigid.centerOfMass = centerOfMass;
    	rigid.maxDepenetrationVelocity = 100f;
    	rigid.maxAngularVelocity = 50f;
    	rigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
    	rigid.drag = 0.2f;
    	rigid.angularDrag = 0.05f;
    	rigid.interpolation = RigidbodyInterpolation.Interpolate;
        // Universe position = relativeRot * world position + relativePos; SyncTrans applies the
        // inverse.
        uPos = Maths.QRotateLF(GameMain.data.relativeRot, (VectorLF3)trans.position) + GameMain.data.relativePos;
    }

    void Start()
    {
        // Outward push of 9 per unit of offset from the blast centre: a piece 1 unit from initPos
        // gets 9 units/s. Then a random kick of up to 8 + 30 * value^3 is added, and the cube
        // keeps most kicks close to 8.
        Vector3 posDelta = (wCenter - initPos) * 9f;
    	posDelta += Random.insideUnitSphere * (8f + Random.value * Random.value * Random.value * 30f);
    	if (GameMain.localPlanet != null)
        {
    		rigid.velocity = initVel + posDelta;
    		rigid.angularVelocity = Random.insideUnitSphere * 10f;
    		if (GameMain.localPlanet.type == EPlanetType.Gas)
            {
                // Gas planets get no collision for wreckage.
                bc.enabled = false;
            }
    	}
        else
        {
            // In space the push is rotated into the universe frame and added to uVel, which
            // Explode seeds with the player's velocity. Spin is disabled because nothing there
            // integrates rotation.
            uVel += Maths.QRotateLF(GameMain.mainPlayer.uRotation, (VectorLF3)posDelta);
            rigid.angularVelocity = Vector3.zero;
            rigid.maxAngularVelocity = 0f;
        }
    	effect = GameObject.Instantiate<ParticleSystem>(Configs.combat.vfxMechaPartBurningPrefab, transform);
    	effect.transform.localPosition = bc.center;
    	// Recorded before subscribing so the first astro change compares against the state at
    	// spawn; OnDestroy unsubscribes.
    	_hasLocalPlanet = GameMain.localPlanet != null;
        GameMain.mainPlayer.onLocalAstroChange += OnLocalAstroChange;
    }

    void OnDestroy()
    {
        // The mesh is a per-wreck copy made in BoneArmorModel.Explode, so this object owns it and
        // must free it.
        Destroy(GetComponentInChildren<MeshFilter>().sharedMesh);
        if(GameMain.mainPlayer != null)
        {
            GameMain.mainPlayer.onLocalAstroChange -= OnLocalAstroChange;
        }
    }

    public void UpdatePhysic()
    {
        VectorLF3 uAcc = VectorLF3.zero;

        if (nearStar != null)
        {
            // Weighted average of planet and star pulls. Each planet's weight is 10^max((800 -
            // d)/150, 0), so a planet 50 units away weighs 10^5 and dominates, while planets
            // beyond 800 weigh 1, the same as the star.
            double planetDenom = 0;
            VectorLF3 planetAcc = VectorLF3.zero;

            for (int i = 0; i < nearStar.planetCount; i++)
            {
                // code below calculates accleration based on planet gravity

                PlanetData pd = nearStar.planets[i];
                VectorLF3 dist = pd.uPosition - uPos;

                double sqMagnitude = dist.magnitude;
                if (sqMagnitude > 1)
                {
                    double gravityRel = System.Math.Max((800f - (float)sqMagnitude) / 150f, 0f);
                    double gravityMult = System.Math.Pow(10.0, gravityRel);
                    VectorLF3 normalized = dist / sqMagnitude;
                    double distRatio = sqMagnitude / pd.realRadius;
                    double scaledRatio = distRatio * 0.800000011920929;
                    // Strength grows linearly inside the planet, is flat from 1 to 1.25 radii
                    // (where 1/(0.8r)^2 exceeds 1 and is capped), then falls with the inverse
                    // square. Example: radius 200 gives a surface value of about 49.5; at distance
                    // 400, r = 2 and the multiplier is 1/1.6^2 ≈ 0.39, about 19.3.
                    double distMult = distRatio < 1.0 ? distRatio : 1.0 / (scaledRatio * scaledRatio);
                    if (distMult > 1.0)
                    {
                        distMult = 1.0;
                    }
                    double surfaceGravity = System.Math.Sqrt((double)pd.realRadius) * 3.5;
                    planetAcc += normalized * (surfaceGravity * distMult * gravityMult);
                    planetDenom += gravityMult;
                }
            }

            VectorLF3 dist2 = nearStar.uPosition - uPos;
            double sqMagnitude2 = dist2.magnitude;
            if (sqMagnitude2 > 1f)
            {
                double starWeight = 1.0;
                VectorLF3 starDir = dist2 / sqMagnitude2;
                double starDistRatio = sqMagnitude2 / (nearStar.orbitScaler * 800f);
                double starScaledRatio = starDistRatio * 0.10000000149011612;
                // Same shape for the star, measured in units of orbitScaler * 800: linear up to 1,
                // full 26.7 up to 10, then the inverse square.
                double starDistMult = starDistRatio < 1.0 ? starDistRatio : 1.0 / (starScaledRatio * starScaledRatio);
                if (starDistMult > 1.0)
                {
                    starDistMult = 1.0;
                }
                double starGravity = 26.7;
                planetAcc += starDir * (starGravity * starDistMult * starWeight);
                planetDenom += starWeight;
            }

            uAcc = planetAcc / planetDenom;
        }

        Vector3 localAcc = Vector3.zero;
        if (uAcc.sqrMagnitude > 1E-06)
        {
        	localAcc = (Vector3)Maths.QInvRotateLF(GameMain.data.relativeRot, uAcc);
        }
        int timeSinceKilled = GameMain.mainPlayer.timeSinceKilled;
        // Scales all motion down as the player's respawn nears. It is 1 until timeSinceKilled
        // reaches 90, then falls linearly to 0 at 200; at 145 it is 1 - 55/110 = 0.5.
        float damping = (timeSinceKilled < 90) ? 1f : ((timeSinceKilled >= 200) ? 0f : (1f - (timeSinceKilled - 90) / 110f));
        VectorLF3 relativePos = GameMain.data.relativePos;
        Quaternion relativeRot = GameMain.data.relativeRot;
        if (GameMain.localPlanet != null)
        {
        	// The step is clamped to between 1/60 and 1/20 s; VelocityChange makes the push
        	// independent of the 200 mass.
        	float deltaTime = Mathf.Clamp(Time.fixedDeltaTime, 0.016666668f, 0.050000004f);
        	rigid.AddForce(localAcc * deltaTime * damping, ForceMode.VelocityChange);
        	uPos = Maths.QRotateLF(relativeRot, (VectorLF3)trans.position) + relativePos;
        }
        else
        {
        	// Space uses a fixed 1/60 s step. Velocity is also multiplied by damping every tick,
        	// so any damping below 1 bleeds speed fast.
        	uVel += uAcc * (0.016666666666666666 * damping);
        	uVel *= damping;
        	VectorLF3 startPos = uPos;
        	VectorLF3 nextPos = startPos + uVel * 0.016666666666666666;
        	VectorLF3 targetPos = nextPos;
        	SpaceSector spaceSector = GameMain.spaceSector;
        	SpaceColliderLogic spaceColliderLogic = spaceSector.physics.spaceColliderLogic;
        	// When the first sail-cast hit is an enemy whose astro has a hive, nextPos is passed
        	// through that astro's transforms to get targetPos. The difference targetPos - nextPos
        	// is removed again when bouncing.
        	if (spaceColliderLogic.sailCastAllCount > 0)
        	{
        		RaycastData raycastData = spaceColliderLogic.sailCastAll[0];
        		if (raycastData.objType == EObjectType.Enemy)
        		{
        			int astroId = spaceSector.enemyPool[raycastData.objId].astroId;
        			if (spaceSector.GetHiveByAstroId(astroId) != null)
        			{
        				VectorLF3 astroPos;
        				Quaternion astroRot;
        				spaceSector.InverseTransformToAstroNext(astroId, nextPos, Quaternion.identity, out astroPos, out astroRot);
        				spaceSector.TransformFromAstro_ref(astroId, out targetPos, ref astroPos);
        			}
        		}
        	}
        	VectorLF3 moveDelta = targetPos - startPos;
        	double magnitude = moveDelta.magnitude;
        	if (magnitude > 1E-10)
        	{
        		VectorLF3 moveDir = moveDelta / magnitude;
        		Vector3 localOrigin = (Vector3)Maths.QInvRotateLF(relativeRot, startPos - relativePos);
        		Vector3 direction = (Vector3)Maths.QInvRotateLF(relativeRot, moveDir);
        		RaycastHit raycastHit;
        		// The sphere of radius 1.4 is cast in local Unity space along the whole step, so
        		// fast pieces cannot skip through colliders.
        		if (Physics.SphereCast(new Ray(localOrigin, direction), 1.4f, out raycastHit, (float)magnitude, 0x82210, QueryTriggerInteraction.Collide))
        		{
        			Vector3 normal = raycastHit.normal;
        			VectorLF3 hitNormal = Maths.QRotateLF(relativeRot, (VectorLF3)normal);
        			double distance = raycastHit.distance;
        			// Stops 0.01 short of the contact and 0.01 off the surface so the next cast
        			// does not start inside it.
        			startPos = startPos + moveDir * (distance - 0.01) + hitNormal * 0.01;
        			magnitude -= distance;
        			if (magnitude < 0.0)
        			{
        				magnitude = 0.0;
        			}
        			moveDelta = moveDir * magnitude;
        			VectorLF3 horz;
        			VectorLF3 vert;
        			Maths.HorzVertVector(moveDelta, hitNormal, out horz, out vert);
        			horz *= 0.10000000149011612;
        			// The remaining motion is cut to 10%; the normal part is reversed and then
        			// forced to point along hitNormal, giving a weak bounce off the surface. uVel
        			// itself is left unchanged.
        			vert *= -0.10000000149011612;
        			if (VectorLF3.Dot(vert, hitNormal) < 0.0)
        			{
        				vert = -vert;
        			}
        			VectorLF3 bounce = horz + vert - (targetPos - nextPos);
        			nextPos = startPos + bounce;
        		}
        	}
        	uPos = nextPos;
        }
        // Applies in both modes so the rigidbody also stops as damping reaches 0.
        rigid.velocity *= damping;
        rigid.angularVelocity *= damping;
    }

    public void SyncTrans()
    {
    	// Float-precision inverse of the uPos formula used in Awake and UpdatePhysic.
    	trans.position = Maths.QInvRotate(GameMain.data.relativeRot, (Vector3)(uPos - GameMain.data.relativePos));
    }

    public void PrepareRespawn()
    {
    	if (effect != null)
    	{
            Destroy(effect.gameObject);
            effect = null;
        }
    	// Kinematic bodies do not support the Continuous mode, so it is switched to speculative
    	// before isKinematic is set.
    	rigid.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        rigid.isKinematic = true;
        bc.enabled = false;
    	for (int i = 0; i < mats.Length; i++)
    	{
            // These are the bone renderer's shared materials, taken in BoneArmorModel.Explode, so
            // the rim light also shows on the mecha model until BoneArmorModel.Respawn clears it.
            mats[i].SetFloat("_RimLight", 1f);
        }
    }

    public void RespawnLogic(int tick)
    {
    	MechaArmorModel mechaArmorModel = GameMain.mainPlayer.mechaArmorModel;
    	Transform trans;
    	if (isPart)
    	{
    		// Targets are looked up on every call, so the piece follows the model as it moves. The
    		// local trans here is the target; this.trans is the wreck's own transform.
    		trans = mechaArmorModel.partModels[armorId].transform;
    		respawnMidPose.position = mechaArmorModel.partModels[armorId].part_renderer.bounds.center;
    	}
    	else
    	{
    		trans = mechaArmorModel.boneModels[armorId].meshObject.transform;
    		respawnMidPose.position = trans.position + mechaArmorModel.boneModels[armorId].armorObject.transform.up * 0.5f;
    	}
    	// The start pose is the current transform, read afresh each call, so each tick moves the
    	// piece a fraction t of the remaining way; at tick 60 it sits exactly on the mid pose.
    	respawnStartPose.position = this.trans.position;
    	respawnStartPose.rotation = this.trans.rotation;
    	respawnMidPose.rotation = trans.rotation;
    	respawnEndPose.position = trans.position;
    	respawnEndPose.rotation = trans.rotation;
    	if (tick <= 60)
    	{
    		float t = Mathf.Clamp01((float)tick / 60f);
    		t = t * t * (3f - 2f * t);
    		this.trans.position = Vector3.Lerp(respawnStartPose.position, respawnMidPose.position, t);
    		this.trans.rotation = Quaternion.Slerp(respawnStartPose.rotation, respawnMidPose.rotation, t);
    	}
    	else
    	{
    		// Stagger by groups of five ids, 10 ticks apart and capped at 60. Id 12 gives 12/5 =
    		// 2, a 20-tick delay. During the delay t clamps to 0 and the piece holds the mid pose.
    		int val = armorId / 5 * 10;
    		int delay = System.Math.Min(60, val);
    		float t = Mathf.Clamp01((float)(tick - 60 - delay) / 60f);
    		t = t * t * (3f - 2f * t);
    		this.trans.position = Vector3.Lerp(respawnMidPose.position, respawnEndPose.position, t);
    		this.trans.rotation = Quaternion.Slerp(respawnMidPose.rotation, respawnEndPose.rotation, t);
    	}
    }

    public void OnLocalAstroChange()
    {
    	bool hasLocalPlanet = GameMain.localPlanet != null;
    	if (hasLocalPlanet && !_hasLocalPlanet)
    	{
            // On landing, the offset from the planet is un-rotated by the planet's rotation into
            // localPosition, and uVel becomes the rigidbody velocity, so motion carries over.
            transform.localPosition = (Vector3)Maths.QInvRotateLF(GameMain.localPlanet.runtimeRotation, uPos - GameMain.localPlanet.uPosition);
            rigid.velocity = (Vector3)Maths.QInvRotateLF(GameMain.localPlanet.runtimeRotation, uVel);
    	}
    	else if(!hasLocalPlanet && _hasLocalPlanet)
    	{
            // On leaving, the local position becomes the offset from the player's universe
            // position.
            transform.localPosition = (Vector3)(uPos - GameMain.mainPlayer.uPosition);
    	}
        _hasLocalPlanet = hasLocalPlanet;
    }

    public void GameTick()
    {
    	UpdatePhysic();
    }

    
}
