/*
 * Holds one sign's type, up to four icon ids with counts, and a position plus size packed into x,
 * y, z and w, with helpers to reset it at a point or clear it entirely.
 */
using System;

public struct SignData
{
	public uint signType;

        public uint iconType;

        public uint iconId0;

        public uint iconId1;

        public uint iconId2;

        public uint iconId3;

        public float count0;

        public float count1;

        public float count2;

        public float count3;

        public float x;

        public float y;

        public float z;

        public float w;

        public const uint NONE = 0u;
        public const uint NO_POWER_CONN = 1u;
        public const uint NO_POWER = 2u;
        public const uint LOW_POWER = 3u;
        public const uint NO_RECIPE = 4u;
        public const uint NEED_SETTING = 5u;
        public const uint NOT_WORKING = 6u;
        public const uint CUT_PRODUCTION_SOON = 7u;
        public const uint NO_FUEL = 8u;
        public const uint NO_DEMAND = 9u;
        public const uint NO_CONNECTION = 10u;
        public const uint NO_AMMO = 14u;
        public const uint SHIELD_GEN_CHARGE = 15u;
        public const uint SHIELD_PROPPING = 16u;
        public const uint SHIELD_BREAK = 17u;

        /// <summary>
        /// 14 fields of 4 bytes each (uint and float) give 56 bytes.
        /// </summary>
        public const int dataLen = 56;

        /// <summary>
        /// Clears type, icons and counts, then pushes _pos outward along its own direction by
        /// _height with the factor (|p| + h) / |p|. Example: pos (0, 3, 4) and height 1 give |p| =
        /// 5, factor 1.2 and (0, 3.6, 4.8), with w set to _size. A zero vector would divide by
        /// zero, so it yields all zeros and w stays 0 rather than _size.
        /// </summary>
        public void Reset(UnityEngine.Vector3 _pos, float _height, float _size)
        {
            signType = 0u;
            iconType = 0u;
            iconId0 = 0u;
            iconId1 = 0u;
            iconId2 = 0u;
            iconId3 = 0u;
            count0 = 0f;
            count1 = 0f;
            count2 = 0f;
            count3 = 0f;
            var magnitude = (float)Math.Sqrt(_pos.x * _pos.x + _pos.y * _pos.y + _pos.z * _pos.z);
            if (magnitude == 0f)
            {
                x = 0f;
                y = 0f;
                z = 0f;
                w = 0f;
            }
            else
            {
                magnitude = (magnitude + _height) / magnitude;
                x = _pos.x * magnitude;
                y = _pos.y * magnitude;
                z = _pos.z * magnitude;
                w = _size;
            }
        }

        /// <summary>
        /// Unlike Reset, also zeroes position and size.
        /// </summary>
        public void SetEmpty()
        {
            signType = 0u;
            iconType = 0u;
            iconId0 = 0u;
            iconId1 = 0u;
            iconId2 = 0u;
            iconId3 = 0u;
            count0 = 0f;
            count1 = 0f;
            count2 = 0f;
            count3 = 0f;
            x = 0f;
            y = 0f;
            z = 0f;
            w = 0f;
        }
} // End of SignData
