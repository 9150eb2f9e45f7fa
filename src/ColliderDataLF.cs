/*
 * Same packed collider record as ColliderData, but with a double-precision VectorLF3 centre and an
 * astroId stored with it. InitFromCollider builds a template from a Unity collider, BindToObject
 * places it relative to an object and records astroId, and the contains tests check points given
 * in the same frame as pos. Two DebugDraw variants map box corners or capsule ends into another
 * frame before drawing. One rotates by astroPose.rrot and adds rpos; the other subtracts rpos and
 * applies the inverse of rrot.
 */
using UnityEngine;

public struct ColliderDataLF
{
	/// <summary>
	/// Bits 0-23 hold the object id; bits 24-25 the shape (InitFromCollider sets 1 for a sphere, 2
	/// for a capsule, 3 for a box); bits 26-28 the object type; bits 29-30 the usage.
	/// </summary>
	public int idType;

	public int astroId;

	public Vector3 ext;

	public float radius;

	public Quaternion q;

	public int link;

	public VectorLF3 pos;

	public int objId => this.idType & 16777215;

	public EColliderShape shape => (EColliderShape)(this.idType >> 24 & 3);

	public EObjectType objType => (EObjectType)(this.idType >> 26 & 7);

	public EColliderUsage usage => (EColliderUsage)(this.idType >> 29 & 3);

	public bool isForBuild => (this.idType >> 29 & 3) == 1;

	public bool notForBuild => (this.idType >> 29 & 3) != 1;

	public void SetEmpty()
	{
		this.idType = 0;
		this.astroId = 0;
		this.pos.x = 0.0;
		this.pos.y = 0.0;
		this.pos.z = 0.0;
		this.ext.x = 0f;
		this.ext.y = 0f;
		this.ext.z = 0f;
		this.radius = 0f;
		this.q.x = 0f;
		this.q.y = 0f;
		this.q.z = 0f;
		this.q.w = 0f;
		this.link = 0;
	}

	public void InitFromCollider(Collider collider, bool independent)
	{
		// The usage is 0 for solid colliders, 1 for triggers and 2 for triggers flagged
		// independent; isForBuild is true only for 1.
		var idtu = (collider.isTrigger ? (independent ? 2 : 1) : 0) << 29;
		if (collider is BoxCollider)
		{
			var boxc = collider as BoxCollider;
			this.idType = (int)(0x03000000 | idtu);
			// The centre comes from a float world point and is only widened to VectorLF3 here.
			this.pos = (VectorLF3)collider.transform.TransformPoint(boxc.center);
			this.ext = boxc.size * 0.5f;
			this.radius = 0f;
			this.q = collider.transform.rotation;
		}
		else if (collider is CapsuleCollider)
		{
			var capc = collider as CapsuleCollider;
			this.idType = (int)(0x02000000 | idtu);
			this.pos = (VectorLF3)collider.transform.TransformPoint(capc.center);
			// ext is set to the half length of the core segment along the capsule axis; for
			// example, height 4 and radius 1 give 1. TransformVector then adds world rotation and
			// scale, which is why q stays identity.
			if (capc.direction == 0)
			{
				this.ext.x = capc.height * 0.5f - capc.radius;
			}
			else if (capc.direction == 1)
			{
				this.ext.y = capc.height * 0.5f - capc.radius;
			}
			else if (capc.direction == 2)
			{
				this.ext.z = capc.height * 0.5f - capc.radius;
			}
			this.ext = collider.transform.TransformVector(this.ext);
			this.radius = capc.radius;
			this.q = Quaternion.identity;
		}
		else if (collider is SphereCollider)
		{
			var sphc = collider as SphereCollider;
			this.idType = (int)(0x01000000 | idtu);
			this.pos = (VectorLF3)collider.transform.TransformPoint(sphc.center);
			this.ext = Vector3.zero;
			this.radius = sphc.radius;
			this.q = Quaternion.identity;
		}
		else
		{
			// Others not supported yet
		}
	}

	/// <summary>
	/// Per-axis scaling is done in double before QRotateLF: pos (0,2,0), scale (1,3,1), identity
	/// rotation and _wpos (0,100,0) give (0,106,0). The mask 0x63000000 keeps only the shape and
	/// usage bits, so the new id and type replace the old ones, and _objId must fit in 24 bits.
	/// Boxes keep unrotated extents and fold _wrot into q, while spheres and capsules rotate ext
	/// directly.
	/// </summary>
	public ColliderDataLF BindToObject(int _objId, int _link, EObjectType _objType, int _astroId, VectorLF3 _wpos, Quaternion _wrot, Vector3 _wscl)
	{
		return new ColliderDataLF
		{
			idType = (this.idType & 0x63000000) | _objId | ((int)_objType << 26),
			astroId = _astroId,
			pos = _wpos + Maths.QRotateLF(_wrot, new VectorLF3(this.pos.x * _wscl.x, this.pos.y * (double)_wscl.y, this.pos.z * (double)_wscl.z)),
			ext = this.shape != EColliderShape.Box ? _wrot * new Vector3(this.ext.x * _wscl.x, this.ext.y * _wscl.y, this.ext.z * _wscl.z) : new Vector3(this.ext.x * _wscl.x, this.ext.y * _wscl.y, this.ext.z * _wscl.z),
			radius = this.radius,
			q = this.shape == EColliderShape.Box ? _wrot * this.q : this.q,
			link = _link
		};
	}

	/// <summary>
	/// Behaves like the scaled overload with a scale of 1 on every axis.
	/// </summary>
	public ColliderDataLF BindToObject(int _objId, int _link, EObjectType _objType, int _astroId, VectorLF3 _wpos, Quaternion _wrot)
	{
		return new ColliderDataLF
		{
			idType = (this.idType & 0x63000000) | _objId | ((int)_objType << 26),
			astroId = _astroId,
			pos = _wpos + Maths.QRotateLF(_wrot, this.pos),
			ext = this.shape != EColliderShape.Box ? _wrot * this.ext : this.ext,
			radius = this.radius,
			q = this.shape == EColliderShape.Box ? _wrot * this.q : this.q,
			link = _link
		};
	}

	/// <summary>
	/// Builds the eight box corners, or the two capsule segment ends, around pos. Each point is
	/// then rotated by astroPose.rrot and offset by astroPose.rpos before drawing; spheres draw
	/// nothing.
	/// </summary>
	public void DebugDraw(AstroPoseR astroPose)
	{
		if (shape == EColliderShape.Box)
		{
			var p0 = pos + (VectorLF3)(q * new Vector3(-ext.x, -ext.y, -ext.z));
			var p1 = pos + (VectorLF3)(q * new Vector3( ext.x, -ext.y, -ext.z));
			var p2 = pos + (VectorLF3)(q * new Vector3( ext.x, -ext.y,  ext.z));
			var p3 = pos + (VectorLF3)(q * new Vector3(-ext.x, -ext.y,  ext.z));
			var p4 = pos + (VectorLF3)(q * new Vector3(-ext.x,  ext.y, -ext.z));
			var p5 = pos + (VectorLF3)(q * new Vector3( ext.x,  ext.y, -ext.z));
			var p6 = pos + (VectorLF3)(q * new Vector3( ext.x,  ext.y,  ext.z));
			var p7 = pos + (VectorLF3)(q * new Vector3(-ext.x,  ext.y,  ext.z));
			p0 = Maths.QRotateLF(astroPose.rrot, p0) + (VectorLF3)astroPose.rpos;
			p1 = Maths.QRotateLF(astroPose.rrot, p1) + (VectorLF3)astroPose.rpos;
			p2 = Maths.QRotateLF(astroPose.rrot, p2) + (VectorLF3)astroPose.rpos;
			p3 = Maths.QRotateLF(astroPose.rrot, p3) + (VectorLF3)astroPose.rpos;
			p4 = Maths.QRotateLF(astroPose.rrot, p4) + (VectorLF3)astroPose.rpos;
			p5 = Maths.QRotateLF(astroPose.rrot, p5) + (VectorLF3)astroPose.rpos;
			p6 = Maths.QRotateLF(astroPose.rrot, p6) + (VectorLF3)astroPose.rpos;
			p7 = Maths.QRotateLF(astroPose.rrot, p7) + (VectorLF3)astroPose.rpos;
			Debug.DrawLine(p0, p1);
			Debug.DrawLine(p1, p2, Color.red);
			Debug.DrawLine(p2, p3, Color.blue);
			Debug.DrawLine(p3, p0);
			Debug.DrawLine(p4, p5);
			Debug.DrawLine(p5, p6);
			Debug.DrawLine(p6, p7, Color.green);
			Debug.DrawLine(p7, p4);
			Debug.DrawLine(p0, p4);
			Debug.DrawLine(p1, p5);
			Debug.DrawLine(p2, p6, Color.blue);
			Debug.DrawLine(p3, p7, Color.blue);
		}
		else if (shape == EColliderShape.Capsule)
		{
			var p0 = pos + (VectorLF3)(q * new Vector3(-ext.x, -ext.y, -ext.z));
			var p1 = pos + (VectorLF3)(q * new Vector3( ext.x,  ext.y,  ext.z));
			p0 = Maths.QRotateLF(astroPose.rrot, p0) + (VectorLF3)astroPose.rpos;
			p1 = Maths.QRotateLF(astroPose.rrot, p1) + (VectorLF3)astroPose.rpos;
			Debug.DrawLine(p0, p1);
		}
	}

	// For debug draw
	public void DebugDraw(VectorLF3 rpos, Quaternion rrot)
	{
		// This is the reverse of the AstroPoseR mapping: each point has rpos subtracted and is
		// then inverse-rotated by rrot.
		if (shape == EColliderShape.Box)
		{
			var p0 = pos + (VectorLF3)(q * new Vector3(-ext.x, -ext.y, -ext.z));
			var p1 = pos + (VectorLF3)(q * new Vector3( ext.x, -ext.y, -ext.z));
			var p2 = pos + (VectorLF3)(q * new Vector3( ext.x, -ext.y,  ext.z));
			var p3 = pos + (VectorLF3)(q * new Vector3(-ext.x, -ext.y,  ext.z));
			var p4 = pos + (VectorLF3)(q * new Vector3(-ext.x,  ext.y, -ext.z));
			var p5 = pos + (VectorLF3)(q * new Vector3( ext.x,  ext.y, -ext.z));
			var p6 = pos + (VectorLF3)(q * new Vector3( ext.x,  ext.y,  ext.z));
			var p7 = pos + (VectorLF3)(q * new Vector3(-ext.x,  ext.y,  ext.z));
			 p0 = Maths.QInvRotateLF(rrot, p0 - rpos);
			p1 = Maths.QInvRotateLF(rrot, p1 - rpos);
			p2 = Maths.QInvRotateLF(rrot, p2 - rpos);
			p3 = Maths.QInvRotateLF(rrot, p3 - rpos);
			p4 = Maths.QInvRotateLF(rrot, p4 - rpos);
			p5 = Maths.QInvRotateLF(rrot, p5 - rpos);
			p6 = Maths.QInvRotateLF(rrot, p6 - rpos);
			p7 = Maths.QInvRotateLF(rrot, p7 - rpos);
			Debug.DrawLine(p0, p1);
			Debug.DrawLine(p1, p2, Color.red);
			Debug.DrawLine(p2, p3, Color.blue);
			Debug.DrawLine(p3, p0);
			Debug.DrawLine(p4, p5);
			Debug.DrawLine(p5, p6);
			Debug.DrawLine(p6, p7, Color.green);
			Debug.DrawLine(p7, p4);
			Debug.DrawLine(p0, p4);
			Debug.DrawLine(p1, p5);
			Debug.DrawLine(p2, p6, Color.blue);
			Debug.DrawLine(p3, p7, Color.blue);
		}
		else if (shape == EColliderShape.Capsule)
		{
			var p0 = pos + (VectorLF3)(q * new Vector3(-ext.x, -ext.y, -ext.z));
			var p1 = pos + (VectorLF3)(q * new Vector3( ext.x,  ext.y,  ext.z));
			 p0 = Maths.QInvRotateLF(rrot, p0 - rpos);
			p1 = Maths.QInvRotateLF(rrot, p1 - rpos);
			Debug.DrawLine(p0, p1);
		}
	}

	// object space
	public bool ContainsInBox(VectorLF3 point)
	{
		// Negating w gives the negated conjugate of a unit quaternion, which is the same inverse
		// rotation. The difference is taken in double and only then narrowed to Vector3, so large
		// coordinates that lie close together keep their precision.
		var iq = q;
		iq.w = -iq.w;
		var lp = iq * (Vector3)(point - pos); // Inverse rot
		return (-ext.x <= lp.x && lp.x <= ext.x) 
			&& (-ext.y <= lp.y && lp.y <= ext.y)
			&& (-ext.z <= lp.z && lp.z <= ext.z);
	}

	// object space
	public bool ContainsInSphere(VectorLF3 point)
	{
		// Comparing the squared distance with radius squared avoids a square root, and the offset
		// is narrowed to float only after the double subtraction.
		var d = (Vector3)(point - pos);
		return d.x * d.x + d.y * d.y + d.z * d.z <= radius * radius;
	}
}
