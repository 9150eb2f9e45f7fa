using System;
using UnityEngine;

public class MilkyWayGenerator
{

    public static VectorLF3 GenerateClusterPosition(int milkySeed, long seed)
    {

        double intens;
        long _seed;
        // Integer division keeps the digits above the lowest eight, and seed % 100000000 below
        // keeps those eight. The two halves seed separate generators.
        _seed = seed / 100000000;
        // Derive two seeds from the upper and lower part of the given seed.
        
        System.Random _random =  new System.Random( (int)_seed );
        // Each draw is below 2^30, so adding the two draws below stays under int.MaxValue.
        int main_seed_milisecond = _random.Next(0,1073741822);
        _random = new System.Random( (int)(seed % 100000000) );
        int system_seed_miliseconds = _random.Next(0,1073741822);
        
        // Generate a random point in the diameter pertaining to the milky way. Then, skew its coordinates to create the universe's spiral trail. 

        _random = new System.Random(main_seed_milisecond + system_seed_miliseconds);
        // _random2 depends only on milkySeed, so every draw from it is shared by all clusters of
        // one galaxy. Adding, removing or reordering any _random2 call shifts every draw after it.
        System.Random _random2 = new System.Random(milkySeed);
        double _t1 = 3600;
        // This maps the high part of the seed onto 0 to 360 degrees in steps of 0.1. For example,
        // a _seed of 1800 gives 180 degrees.
        double rot_factor = (double)( ( _seed % _t1 ) * ( 360 / _t1) );
        double r = _random2.Next( 3000, 6000);
        double r_ = _seed / _t1 + r;
        double max_r = 100000000/_t1 + (double) r;
        rot_factor += ( _random.NextDouble() - 0.5 ) / 10;

        double er = max_r / 100;
        er *= Math.Cos( (double) seed / 100000000 );
        double y_max = max_r / 100;
        int noise_res = _random2.Next(5,10);
        float noise_shift_x = _random2.Next(0,10000);
        float noise_shift_y = _random2.Next(0,10000);
        int spikes = _random2.Next(1,4);
        // The x coordinate is the radial fraction (r_ - r) / (max_r - r) scaled by noise_res. Its
        // value is recomputed with the final radii further down.
        float perlin_factor = Mathf.PerlinNoise( (float) ((r_ - r) / (max_r - r) * noise_res + noise_shift_x), (float) ( rot_factor/360 * noise_res * spikes + noise_shift_y) ); // Factor between 0-1 to be out of the milky way filaments.
        float perlin_condition = (float) (_random2.NextDouble() / 4 + 0.1);
        if (perlin_factor > perlin_condition)
        {
            rot_factor = rot_factor % 360;
            double rot_spike = rot_factor / 90;
            int iter = (int)rot_spike;
            rot_spike -= iter;
            rot_spike -= 0.5;
            // The inner term goes negative once |er| exceeds y_max + 1, which turns the square
            // root into NaN. Here er is at most max_r/100, so it stays below y_max.
            double cf = Math.Sqrt((1.0 - Math.Pow((er/(y_max + 1)),2))/3 + 0.01);
            // cf squared is below 1, so the offset from the quadrant middle shrinks and angles
            // gather toward 45, 135, 225 and 315 degrees. For example, an offset of 0.4 with cf² =
            // 0.34 becomes 0.136.
            rot_spike = rot_spike * cf * cf + 0.5;
            rot_factor = (iter + rot_spike) * 90;
            double factor2 = (_random2.NextDouble() * 2 + 1) * 10.0;
            rot_factor += ( perlin_factor - 0.5) * factor2;
            er += ( _random.NextDouble() + perlin_factor - 1 )*1000;
            y_max += 1000 ;
        }

        double _phi_1 = 2 * Math.PI;
        double _phi_2 = 2 * Math.PI;
        double _phi_3 = 2 * Math.PI;
        intens = r_ / r ;
        // 0.01745329238474369 is pi/180 as a double; it converts degrees to radians here and in
        // the final cartesian conversion.
        double a = rot_factor * 0.01745329238474369;
        double noise_1_k = (_random2.NextDouble() * 2) + 6;
        double noise_2_k = (_random2.NextDouble() * 2) + 15;
        double noise_3_k = (_random2.NextDouble() * 4) + 17;
        double _phi_1_0 = _random2.NextDouble() * _phi_1;
        double _phi_2_0 = _random2.NextDouble() * _phi_2;
        double _phi_3_0 = _random2.NextDouble() * _phi_3;
        // The three-term sum lies in [-3, 3], so noise_factor stays in [1, 2] and the division
        // above it never hits zero.
        double noise_factor = ( Math.Cos( noise_1_k * ( a + _phi_1_0 )) + Math.Sin( noise_2_k * ( a + _phi_2_0 )) + Math.Cos( noise_3_k * ( a + _phi_3_0 ))) / 6 + 1.5;
        r_ = intens / noise_factor * r;
        r /= 2;
        max_r /= 2;

        // Run a certain cantity of iterations to create a variable concentration of stars along the spiral.
        System.Random _random_rot = new System.Random((int)((rot_factor + er)*1000));
        
        // A random radius is obtained. Said radius pasically determines how far from the edge of the galaxy we will spawn the start.
        int r_random = _random2.Next(800,(int)(r-500));
        // r_random is drawn from the halved r, so the upper bound r-500 must stay above 800, which
        // requires r before halving to be above 2600; r is drawn from 3000 to 5999.
        r_ -= _random_rot.NextDouble() * (r-r_random);
        r = r_random;
        _random_rot = null;
        // Each pass advances the angle by sqrt(r_) / 2.1 degrees, which winds the spiral harder at
        // larger radii. The passes use different frequency bands and scale factors, so their order
        // matters.
        for(int i = 0; i < 5; i++){
            rot_factor += Math.Sqrt(r_) / 2.1;
            double a_ = rot_factor * 0.01745329238474369;
            double intens_ = Math.Abs(er / y_max);
            intens = r_ / r;
            
            double phi_1 = _random2.NextDouble() * _phi_1;
            double phi_2 = _random2.NextDouble() * _phi_2;
            double phi_3 = _random2.NextDouble() * _phi_3;
            double phi_4 = _random2.NextDouble() * _phi_1;
            
            if( i == 0) {
                double noise_1_k_ = _random2.NextDouble() * 2 + 1.5;
                double noise_2_k_ = _random2.NextDouble() * 2 + 2.5;
                double noise_3_k_ = _random2.NextDouble() * 3 + 4;
                double noise_4_k_ = _random2.NextDouble() * 3 + 6;

                double f = ( Math.Sin( noise_1_k_ * ( a_ + phi_1 )) + Math.Cos( noise_2_k_ * ( a_ + phi_2 )) + Math.Sin( noise_3_k_ * ( a_ + phi_3 )) + Math.Cos( noise_4_k_ * ( a_ + phi_4 )) )/10 + 0.5 + 0.2 + 0.8 * ( -Math.Pow(intens_,2) + 1 );
                intens *= f;
                r_ = intens * r;
                max_r *= 1.9;
            }
            else if(i == 1) {
                double noise_1_k_ = _random2.NextDouble() * 4 + 4;
                double noise_2_k_ = _random2.NextDouble() * 4 + 8;
                double noise_3_k_ = _random2.NextDouble() * 6 + 15;
                double noise_4_k_ = _random2.NextDouble() * 6 + 20;

                double f = ( Math.Sin( noise_1_k_ * ( a_ + phi_1 )) + Math.Cos( noise_2_k_ * ( a_ + phi_2 )) + Math.Sin( noise_3_k_ * ( a_ + phi_3 )) + Math.Cos( noise_4_k_ * ( a_ + phi_4 )) )/20 + 0.4 + 0.4 + 0.6 * ( -Math.Pow(intens_,3) + 1 );
                intens *= f;
                r_ = intens * r;
                max_r *= 1.6;
            }
            else if(i == 2) {
                double noise_1_k_ = _random2.NextDouble() * 6 + 15;
                double noise_2_k_ = _random2.NextDouble() * 6 + 22;
                double noise_3_k_ = _random2.NextDouble() * 10 + 38;
                double noise_4_k_ = _random2.NextDouble() * 10 + 48;

                double f = ( Math.Sin( noise_1_k_ * ( a_ + phi_1 )) + Math.Cos( noise_2_k_ * ( a_ + phi_2 )) + Math.Sin( noise_3_k_ * ( a_ + phi_3 )) + Math.Cos( noise_4_k_ * ( a_ + phi_4 )) )/50 + 0.8 + 0.2 * ( -Math.Pow(intens_,4) + 1 );
                intens *= f;
                r_ = intens * r;
                max_r *= 1.08;
            }
            else if(i == 3) {
                // Cos of an arbitrary integer acts as a pseudo-random value in [-1, 1], giving a
                // jitter of up to ±500.
                r_ += Math.Cos( (double) (_random.Next()/2) )*500;
                max_r += 500 ;
                r -= 500;
            }
            else {
                double noise_1_k_ = _random2.NextDouble() * 1.5 + 2.5;
                double noise_2_k_ = _random2.NextDouble() * 1.5 + 3.5;
                double noise_3_k_ = _random2.NextDouble() * 2 + 9;
                double noise_4_k_ = _random2.NextDouble() * 2 + 11;

                double f = ( Math.Sin( noise_1_k_ * ( a_ + phi_1 )) + Math.Cos( noise_2_k_ * ( a_ + phi_2 )) + Math.Sin( noise_3_k_ * ( a_ + phi_3 )) + Math.Cos( noise_4_k_ * ( a_ + phi_4 )) )/100 + 0.8 + 0.1 * ( -Math.Pow(intens_,4) + 1 );
                intens *= f;
                r_ = intens * r;
                r *= 0.9;
                max_r *= 0.95; 
            }
        }

        // Adjust the y axis deviation from the milky way. Also add some distribution further away from the galactic center of the disc. 

        if( _random.NextDouble() < 0.2 ){
            r_ *= Math.Sqrt( _random.NextDouble() );
            double adding_factor = r_ / max_r;
            double parabola = 5000 * Math.Pow(-adding_factor*adding_factor + 1, 4) * Math.Pow(_random.NextDouble(), 2 );
            // Math.Sign(0) is 0, so a cluster with er exactly 0 gets no lift here or from the
            // Perlin step below.
            er += parabola * Math.Sign(er);
        }

        perlin_factor = Mathf.PerlinNoise( (float) ((r_ - r) / (max_r - r) * noise_res + noise_shift_x), (float) ( rot_factor/360 * noise_res * spikes + noise_shift_y) );
        er += Math.Sign( er ) *  (Math.Abs(er) / 3 * ( perlin_factor + _random.NextDouble() ) );

        // Transform to cartesian coordinates.

        VectorLF3 ret = new VectorLF3( r_ * Math.Cos( rot_factor * 0.01745329238474369 ), er, r_ * Math.Sin( rot_factor * 0.01745329238474369 ) );

        // Scatter the star cluster randomly around the generated vector to make it look bigger, and make the ones belonging to the galactic folding be slightly further away from the milky way axis. This ensures that these stars don't look like they are simply forming a random cloud of stars.

        VectorLF3 _ret = new VectorLF3( ret.x, 0, ret.z );
        // Height above 5000 clamps this factor to 0, so those clusters get only the 200 to 500
        // radial push.
        float _intens = (float) (1 - Math.Abs(er) / 5000);
        _intens = Mathf.Clamp( _intens , 0 , 1);
        VectorLF3 _scr = _ret.normalized;
        // This is set after normalizing, so the offset carries a small vertical component and its
        // length is slightly above the scale factor. A centred point (x = z = 0) depends on how
        // VectorLF3 normalizes a zero vector.
        _scr.y = _random.NextDouble() * 0.2 - 0.1;
        _ret = _scr * ( _random.NextDouble() * 300 + 4000 * _intens + 200);
        ret += _ret;

        return ret;

    }

}
