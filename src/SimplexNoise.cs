// Seeded 3D simplex noise in about [-1, 1], and its fractal sum over octaves.
public class SimplexNoise
{
	/// <summary>
	/// Twelve gradient directions, one per edge midpoint of a cube; the corner hashes below pick
	/// one with % 12.
	/// </summary>
	private static readonly int[][] grad3 = new int[][]
	{
		new int[] { 1, 1, 0 }, new int[] { -1, 1, 0 }, new int[] { 1, -1, 0 }, new int[] { -1, -1, 0 },
		new int[] { 1, 0, 1 }, new int[] { -1, 0, 1 }, new int[] { 1, 0, -1 }, new int[] { -1, 0, -1 },
		new int[] { 0, 1, 1 }, new int[] { 0, -1, 1 }, new int[] { 0, 1, -1 }, new int[] { 0, -1, -1 }
	};

	/// <summary>
	/// F3 skews input space onto the simplex grid and G3 unskews it back. They are the 3D constants
	/// (sqrt(4)-1)/3 and (1-1/sqrt(4))/6.
	/// </summary>
	private const double F3 = 1.0 / 3.0;

	private const double G3 = 1.0 / 6.0;

	// The permutation table, doubled so that indices up to 511 need no wrap.
	private int[] perm = new int[512];

	public SimplexNoise(int seed)
	{
		int[] p = new int[256];
		for (int i = 0; i < 256; i++)
		{
			p[i] = i;
		}
		DotNet35Random random = new DotNet35Random(seed);
		// Fisher-Yates shuffle: each step swaps slot i with a slot in [0, i], so the table is a
		// permutation of 0..255 fixed by the seed's random sequence.
		for (int i = 255; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		for (int i = 0; i < 512; i++)
		{
			// Second half repeats the first, so perm[a + perm[b]] with a up to 256 and perm[b] up
			// to 255 stays inside 512.
			this.perm[i] = p[i & 255];
		}
	}

	private static int FastFloor(double x)
	{
		int xi = (int)x;
		// The cast truncates toward zero, so negative non-integers need one less. Example: -1.5
		// casts to -1, and -1.5 < -1 gives -2.
		return (x < xi) ? (xi - 1) : xi;
	}

	private static double Dot(int[] g, double x, double y, double z)
	{
		return g[0] * x + g[1] * y + g[2] * z;
	}

	public double Noise(double xin, double yin, double zin)
	{
		double s = (xin + yin + zin) * F3;
		int i = FastFloor(xin + s);
		int j = FastFloor(yin + s);
		int k = FastFloor(zin + s);
		double t = (i + j + k) * G3;
		double x0 = xin - (i - t);
		double y0 = yin - (j - t);
		double z0 = zin - (k - t);
		int i1, j1, k1, i2, j2, k2;
		// The order of the offsets inside the unit cube picks which of its six tetrahedra holds
		// the point, and so the second and third corners.
		if (x0 >= y0)
		{
			if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
			else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
			else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
		}
		else
		{
			if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
			else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
			else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
		}
		double x1 = x0 - i1 + G3;
		double y1 = y0 - j1 + G3;
		double z1 = z0 - k1 + G3;
		double x2 = x0 - i2 + 2.0 * G3;
		double y2 = y0 - j2 + 2.0 * G3;
		double z2 = z0 - k2 + 2.0 * G3;
		double x3 = x0 - 1.0 + 3.0 * G3;
		double y3 = y0 - 1.0 + 3.0 * G3;
		double z3 = z0 - 1.0 + 3.0 * G3;
		int ii = i & 255;
		int jj = j & 255;
		int kk = k & 255;
		// The largest index reached is 255 + 1 + 255 = 511, which the doubled table covers without
		// masking again.
		int gi0 = this.perm[ii + this.perm[jj + this.perm[kk]]] % 12;
		int gi1 = this.perm[ii + i1 + this.perm[jj + j1 + this.perm[kk + k1]]] % 12;
		int gi2 = this.perm[ii + i2 + this.perm[jj + j2 + this.perm[kk + k2]]] % 12;
		int gi3 = this.perm[ii + 1 + this.perm[jj + 1 + this.perm[kk + 1]]] % 12;
		double n = 0.0;
		// A corner only contributes inside radius squared 0.6 of the point. The (0.6 - d²)^4
		// falloff reaches zero at that edge.
		double t0 = 0.6 - x0 * x0 - y0 * y0 - z0 * z0;
		if (t0 > 0.0)
		{
			t0 *= t0;
			n += t0 * t0 * Dot(grad3[gi0], x0, y0, z0);
		}
		double t1 = 0.6 - x1 * x1 - y1 * y1 - z1 * z1;
		if (t1 > 0.0)
		{
			t1 *= t1;
			n += t1 * t1 * Dot(grad3[gi1], x1, y1, z1);
		}
		double t2 = 0.6 - x2 * x2 - y2 * y2 - z2 * z2;
		if (t2 > 0.0)
		{
			t2 *= t2;
			n += t2 * t2 * Dot(grad3[gi2], x2, y2, z2);
		}
		double t3 = 0.6 - x3 * x3 - y3 * y3 - z3 * z3;
		if (t3 > 0.0)
		{
			t3 *= t3;
			n += t3 * t3 * Dot(grad3[gi3], x3, y3, z3);
		}
		// Scales the summed corner contributions to about [-1, 1].
		return 32.0 * n;
	}

	// Sum of octaves of noise, each at lacunarity times the frequency and persistence times the
	// amplitude of the one before; the first octave has amplitude 1.
	public double Noise3DFBM(double x, double y, double z, int octaves, double persistence, double lacunarity)
	{
		double sum = 0.0;
		double amp = 1.0;
		double freq = 1.0;
		// With octaves <= 0 the sum is 0. Example: persistence 0.5 and lacunarity 2 give
		// amplitudes 1, 0.5, 0.25, so three octaves reach at most about 1.75 in magnitude.
		for (int o = 0; o < octaves; o++)
		{
			sum += this.Noise(x * freq, y * freq, z * freq) * amp;
			amp *= persistence;
			freq *= lacunarity;
		}
		return sum;
	}
}
