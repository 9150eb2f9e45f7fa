// What the game uploads to the Milky Way: the record with the player's name, the record without
// it, or nothing. The values are the option's combo box indices.
public enum EUploadDataToMilkyWay
{
	Normal,
	Anonymous,
	Ban
}
