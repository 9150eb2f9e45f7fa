public class DysonNode
{
}
