public struct SailBullet
{
}
