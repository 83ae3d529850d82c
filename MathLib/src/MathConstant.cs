/*
 * Converts angles between degrees and radians for the Euler-angle code of Matrix3.
 */
using System;

namespace MathLib
{
    public static class MathConstant
    {
        public static double DegreesToRadians(double degrees) => degrees * Math.PI / 180.0;

        public static double RadiansToDegrees(double radians) => radians * 180.0 / Math.PI;
    }
}
