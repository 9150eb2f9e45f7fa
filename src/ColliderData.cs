/*
 * Holds one collider as a flat record: a packed idType word, a world centre, extents, a radius, a
 * rotation and a link value. InitFromCollider fills it from a Unity box, capsule or sphere
 * collider. BindToObject places such a template into world space for an object, and ContainsInBox
 * and ContainsInSphere test points against the result. idType keeps the object id in bits 0-23,
 * the shape in 24-25, the object type in 26-28 and the usage in 29-30.
 */
using UnityEngine;

public struct ColliderData
{
	/// <summary>
	/// Sum of the sizes noted beside each field: 4 + 12 + 12 + 4 + 16 + 4 = 52.
	/// </summary>
	public const int dataLen = 52;

	public int idType; // 4

	public Vector3 pos; // 12

	public Vector3 ext; // 12

	public float radius; // 4

	public Quaternion q; // 16

	public int link; // 4

	// Collider ID, 24 bit
	public int objId => idType & 16777215;

	// Collider shape, 2 bit
	public EColliderShape shape => (EColliderShape)(this.idType >> 24 & 3);

	// master object type, 3 bit
	public EObjectType objType => (EObjectType)(this.idType >> 26 & 7);

	// collider usage in building system
	public EColliderUsage usage => (EColliderUsage)(this.idType >> 29 & 3);

	public bool isForBuild => (this.idType >> 29 & 3) == 1;

	public bool notForBuild => (this.idType >> 29 & 3) != 1;

	public void SetEmpty()
	{
		this.idType = 0;
		this.pos.x = 0f;
		this.pos.y = 0f;
		this.pos.z = 0f;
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
		// The usage bits are 0 for a solid collider, 1 for a trigger, and 2 for a trigger when
		// independent is true; only the value 1 makes isForBuild true.
		var idtu = (collider.isTrigger ? (independent ? 2 : 1) : 0) << 29;
		if (collider is BoxCollider)
		{
			var boxc = collider as BoxCollider;
			this.idType = (int)(0x03000000 | idtu);
			this.pos = collider.transform.TransformPoint(boxc.center);
			this.ext = boxc.size * 0.5f;
			this.radius = 0f;
			this.q = collider.transform.rotation;
		}
		else if (collider is CapsuleCollider)
		{
			var capc = collider as CapsuleCollider;
			this.idType = (int)(0x02000000 | idtu);
			this.pos = collider.transform.TransformPoint(capc.center);
			// ext becomes the half length of the capsule's core segment along its axis; for
			// example, height 4, radius 1 and direction 1 give ext.y = 1. TransformVector then
			// applies the world rotation and scale to it, so q stays identity.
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
			this.pos = collider.transform.TransformPoint(sphc.center);
			this.ext = Vector3.zero;
			this.radius = sphc.radius;
			this.q = Quaternion.identity;
		}
		else
		{
			// Others not supported yet
		}
	}

	public ColliderData BindToObject(int _objId, int _link, EObjectType _objType, Vector3 _wpos, Quaternion _wrot, Vector3 _wscl)
	{
		// The mask 0x63000000 keeps the shape and usage bits and clears the id and type bits
		// before the new ones are ORed in, so _objId is expected to fit in 24 bits. Scale applies
		// per axis before rotation: pos (1,0,0), scale (2,1,1), identity rotation and _wpos
		// (10,0,0) give (12,0,0). A box keeps its extents in its own frame and folds the rotation
		// into q; other shapes rotate ext itself.
		return new ColliderData
		{
			idType = (this.idType & 0x63000000) | _objId | ((int)_objType << 26),
			pos = _wpos + _wrot * new Vector3(this.pos.x * _wscl.x, this.pos.y * _wscl.y, this.pos.z * _wscl.z),
			ext = this.shape != EColliderShape.Box ? _wrot * new Vector3(this.ext.x * _wscl.x, this.ext.y * _wscl.y, this.ext.z * _wscl.z) : new Vector3(this.ext.x * _wscl.x, this.ext.y * _wscl.y, this.ext.z * _wscl.z),
			radius = this.radius,
			q = this.shape == EColliderShape.Box ? _wrot * this.q : this.q,
			link = _link
		};
	}

	public ColliderData BindToObject(int _objId, int _link, EObjectType _objType, Vector3 _wpos, Quaternion _wrot)
	{
		return new ColliderData
		{
			idType = (this.idType & 0x63000000) | _objId | ((int)_objType << 26),
			pos = _wpos + _wrot * this.pos,
			ext = this.shape != EColliderShape.Box ? _wrot * this.ext : this.ext,
			radius = this.radius,
			q = this.shape == EColliderShape.Box ? _wrot * this.q : this.q,
			link = _link
		};
	}
	
	// For debug draw
	public void DebugDraw()
	{
		if (shape == EColliderShape.Box)
		{
			var p0 = pos + q * new Vector3(-ext.x, -ext.y, -ext.z);
			var p1 = pos + q * new Vector3( ext.x, -ext.y, -ext.z);
			var p2 = pos + q * new Vector3( ext.x, -ext.y,  ext.z);
			var p3 = pos + q * new Vector3(-ext.x, -ext.y,  ext.z);
			 var p4 = pos + q * new Vector3(-ext.x,  ext.y, -ext.z);
			var p5 = pos + q * new Vector3( ext.x,  ext.y, -ext.z);
			var p6 = pos + q * new Vector3( ext.x,  ext.y,  ext.z);
			var p7 = pos + q * new Vector3(-ext.x,  ext.y,  ext.z);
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
			var p0 = pos + q * new Vector3(-ext.x, -ext.y, -ext.z);
			var p1 = pos + q * new Vector3( ext.x,  ext.y,  ext.z);
			Debug.DrawLine(p0, p1);
		}
	}

	public bool ContainsInBox(Vector3 point)
	{
		// Negating w turns a unit quaternion into its negated conjugate, which is the same inverse
		// rotation, so lp is the point in the box's local frame.
		var iq = q;
		iq.w = -iq.w;
		var lp = iq * (point - pos); // Inverse rot
		return (-ext.x <= lp.x && lp.x <= ext.x) 
			&& (-ext.y <= lp.y && lp.y <= ext.y)
			&& (-ext.z <= lp.z && lp.z <= ext.z);
	}

	public bool ContainsInSphere(Vector3 point)
	{
		var d = point - pos;
		return d.x * d.x + d.y * d.y + d.z * d.z <= radius * radius;
	}
}
