public struct DFPatternBuilderInst
{
}
