// The mecha's replicator.
public class MechaForge
{
	public Mecha mecha;

	// Items made per second relative to the base speed, as upgraded by research.
	public float actualReplicateSpeed => this.mecha.replicateSpeed;

	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
	}
}
