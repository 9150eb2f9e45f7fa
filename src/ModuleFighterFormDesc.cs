public struct ModuleFighterFormDesc
{
}
