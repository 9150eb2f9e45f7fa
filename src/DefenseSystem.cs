public class DefenseSystem
{
}
