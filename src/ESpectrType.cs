// A star's spectral class, from the coolest (M) to the hottest (O); X is a star without one (dwarfs, neutron stars, black holes).
public enum ESpectrType
{
	M = -4,
	K = -3,
	G = -2,
	F = -1,
	A = 0,
	B = 1,
	O = 2,
	X = 3
}
