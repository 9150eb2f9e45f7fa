// A star's spectral class, from the coolest (M) to the hottest (O); X is a star without one (dwarfs, neutron stars, black holes).
public enum ESpectrType
{
	M = 0,
	K = 1,
	G = 2,
	F = 3,
	A = 4,
	B = 5,
	O = 6,
	X = 7
}
