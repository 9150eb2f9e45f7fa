public class SpaceSector
{
}
