public struct ExpiryOrder
{
}
