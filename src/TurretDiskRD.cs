public struct TurretDiskRD
{
}
