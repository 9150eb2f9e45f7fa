// One bit per ETargetType: bit n is 1 << (int)type.
[System.Flags]
public enum ETargetTypeMask
{
	None = 0,
	Entity = 1 << 0,
	Vegetable = 1 << 1,
	Vein = 1 << 2,
	Enemy = 1 << 4,
	Craft = 1 << 6,
	Player = 1 << 7,
	All = Entity | Vegetable | Vein | Enemy | Craft | Player | 1 << 8 | 1 << 9,
	NotPlayer = All & ~Player
}
