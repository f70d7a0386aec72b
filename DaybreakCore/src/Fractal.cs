/*
 * Builds fractal noise values from octaves of the base GetNoise sample. Each octave scales the
 * input coordinates by m_fLacunarity and weights its sample by a precomputed entry of m_fExponent,
 * and the octaves are either summed or multiplied. Init must run first, because it fills that
 * table from the Hurst parameter and lacunarity. Every method except fBmTest3 writes scaled
 * coordinates into its own four-element scratch array. The basic variants clamp to just inside ±1,
 * while the test and ridged variants fold the sum back into [-1, 1] and reshape it with a power
 * curve.
 */
using System;

namespace Daybreak.Core {
    public class Fractal : Noise {
        /// <summary>
        /// Size of the exponent table; every octave index read from it, including the one for a
        /// fractional last octave, must stay below this.
        /// </summary>
        public const int MAX_OCTAVES = 128;
        /// <summary>
        /// Fractional octave parts at or below this count as zero, so no partial octave is sampled.
        /// </summary>
        public const float DELTA = (float)1.0E-6;

        /// <summary>
        /// Hurst parameter
        /// </summary>
        protected float m_fH;
        /// <summary>
        /// Granularity
        /// </summary>
        protected float m_fLacunarity;
        /// <summary>
        /// Frequency multipliers
        /// </summary>
        protected float[] m_fExponent = new float[MAX_OCTAVES];

        /// <summary>
        /// One scratch buffer per method, so calls reuse storage instead of allocating; each holds
        /// four coordinates and is overwritten on every call.
        /// </summary>
        private float[] fBm_fTemp = new float[4];
        private float[] fBmTest_fTemp = new float[4];
        private float[] fBmTest2_fTemp = new float[4];
        private float[] Turbulence_fTemp = new float[4];
        private float[] Multifractal_fTemp = new float[4];
        private float[] Heterofractal_fTemp = new float[4];
        private float[] HybridMultifractal_fTemp = new float[4];
        private float[] RidgedMultifractal_fTemp = new float[4];

        public Fractal (int nDimensions, int nSeed, float fH, float fLacunarity) : base() {
            Init(nDimensions, nSeed, fH, fLacunarity);
        }

        /// <summary>
        /// Calls the base Init first, then gives octave i the weight lacunarity^(-i*H); with H = 1
        /// and lacunarity 2 the weights are 1, 0.5, 0.25 and so on.
        /// </summary>
        protected void Init(int nDimensions, int nSeed, float fH, float fLacunarity) {
            Init(nDimensions, nSeed);
            this.m_fH = fH;
            this.m_fLacunarity = fLacunarity;

            double f = 1.0;
            for (int i = 0; i < MAX_OCTAVES; i++) {
                // Compute weight for each frequency.
                m_fExponent[i] = (float)Math.Pow(f, -m_fH);
                f *= m_fLacunarity;
            }
        }

        /// <summary>
        /// Returns Fractional Brownian Motion - accurate to about .01.
        /// </summary>
        /// <param name="f">Multidimensional point</param>
        /// <param name="fOctaves">Octaves in fractal (can be fractional)</param>
        public float fBm(float[] f, float fOctaves) {
            int i;

            float fResult = 0f;

            for (i = 0; i < m_nDimensions; i++)
                fBm_fTemp[i] = f[i];

            // The float comparison admits every integer below fOctaves, so for 3.5 the loop runs i
            // = 0 to 3 and the fraction 0.5 then weights a fifth sample at m_fExponent[4].
            for (i = 0; i < fOctaves; i++) {
                fResult += GetNoise(fBm_fTemp) * m_fExponent[i];
                for (int j = 0; j < m_nDimensions; j++)
                    fBm_fTemp[j] *= m_fLacunarity;
            }

            // Attenuate the final octave.
            fOctaves -= (int)fOctaves;
            // The integer part was removed just above, so only the fraction scales this extra
            // sample, which is taken at coordinates already scaled past the last full octave.
            if (fOctaves > DELTA)
                fResult += fOctaves * GetNoise(fBm_fTemp) * m_fExponent[i];
            return Clamp(-.99999f, .99999f, fResult);
        }

        /// <summary>
        /// Doubles the point and adds fOffset to every octave's noise; octave 0 keeps weight 1 and
        /// later octaves use their table weights.
        /// </summary>
        public float fBmTest(float[] f, float fOctaves, float fOffset) {
            int i = 0;

            for (; i < m_nDimensions; i++)
                fBmTest_fTemp[i] = f[i]*2f;

            

            int j;
            float fResult = GetNoise(fBmTest_fTemp) + fOffset;
            for (i = 1; i < fOctaves; i++) {
                for (j = 0; j < m_nDimensions; j++)
                    fBmTest_fTemp[j] *= m_fLacunarity;
                fResult += (GetNoise(fBmTest_fTemp) + fOffset) * m_fExponent[i];
            }

            // Reflects the sum back into [-1, 1] about the bounds: 3.5 becomes -1.5 and then -0.5.
            while (Math.Abs(fResult) > 1f) {
                if (fResult > 0)
                    fResult = 2f - fResult;
                else
                    fResult = -2f - fResult;
            }

            // Negative values take a 0.7 power but keep their sign (-0.5 becomes about -0.616);
            // positive ones use an exponent varied by one more noise sample at the last octave's
            // coordinates.
            if (fResult <= 0f)
                fResult = -(float)Math.Pow(-fResult, .7);
            else
                fResult = (float) Math.Pow(fResult, 1.0 + GetNoise(fBmTest_fTemp) * fResult);

            return fResult;
        }

        /// <summary>
        /// Runs two stages with fixed octave counts: indices 0 to 5 build a folded base value, and
        /// indices 6 to 12 build a detail term from inverted absolute noise.
        /// </summary>
        public float fBmTest2(float[] f, float fOctaves, float fGain, float fOffset) {
            int i = 0;

            for (; i < m_nDimensions; i++)
                fBmTest2_fTemp[i] = f[i] * 2f;



            int j;

            float fResult = GetNoise(fBmTest2_fTemp) + fOffset;

            for (i = 1; i < 6; i++) {
                for (j = 0; j < m_nDimensions; j++)
                    fBmTest2_fTemp[j] *= m_fLacunarity;
                fResult += (GetNoise(fBmTest2_fTemp) + fOffset) * m_fExponent[i];
            }

            // Scales the six-octave sum down before folding, so less of it wraps around.
            fResult *= .7f;

            while (Math.Abs(fResult) > 1f) {
                if (fResult > 0)
                    fResult = 2f - fResult;
                else
                    fResult = -2f - fResult;
            }

            // Ties the detail term's strength to the folded base value.
            fGain *= fResult;

            float fResult2 = 0f;

            // Octave 6 reuses octave 5's coordinates unscaled; (1 - |noise|)^2 is largest where
            // the noise is near zero.
            float s = (1f - Math.Abs(GetNoise(fBmTest2_fTemp)));
            s *= s;
            fResult2 += s * m_fExponent[6];

            for (i = 7; i < 13; i++) {
                for (j = 0; j < m_nDimensions; j++)
                    fBmTest2_fTemp[j] *= m_fLacunarity;

                // The previous octave's s times the gain, clamped, weights this octave, so detail
                // is strong only where the preceding octave was strong.
                float a = Clamp(0f, 1, s * fGain);

                s = (1f - Math.Abs(GetNoise(fBmTest2_fTemp)));
                s *= s;
                // Squaring twice makes this term (1 - |noise|)^4, sharper than octave 6.
                s *= s;
                s *= a;

                // Subtracting 0.5 centres each detail octave around zero.
                fResult2 += (s - .5f) * m_fExponent[i];
            }

            // Adds the detail scaled by SqrtWithSign of the base, with the sign of that product
            // flipped when the base is negative.
            if (fResult < 0)
                fResult2 = fResult - (fResult2 * SqrtWithSign(fResult));
            else
                fResult2 = fResult + (fResult2 * SqrtWithSign(fResult));

            return fResult2;
        }


        /// <summary>
        /// Same base stage as fBmTest2, but in a newly allocated array, so it shares no scratch
        /// buffer; negative bases return unchanged and positive ones are lowered by a detail term.
        /// </summary>
        public float fBmTest3(float[] f, float fOctaves, float fGain, float fOffset) {
            int i;

            float[] ff = new float[4];
            for (i = 0; i < m_nDimensions; i++)
                ff[i] = f[i] * 2f;

            float fResult = GetNoise(ff) + fOffset;

            for (i = 1; i < 6; i++) {
                for (int j = 0; j < m_nDimensions; j++)
                    ff[j] *= m_fLacunarity;
                fResult += (GetNoise(ff) + fOffset) * m_fExponent[i];
            }

            while (Math.Abs(fResult) > 1f) {
                if (fResult > 0)
                    fResult = 2f - fResult;
                else
                    fResult = -2f - fResult;
            }

            if (fResult < 0)
                return fResult;
            // Detail octaves 6 to 12 sum gain times absolute noise at their table weights,
            // starting from octave 5's coordinates.
            float fResult2 = fGain * Math.Abs(GetNoise(ff)) * m_fExponent[6];
            for (i = 7; i < 13; i++) {
                for (int j = 0; j < m_nDimensions; j++)
                    ff[j] *= m_fLacunarity;

                fResult2 += fGain * Math.Abs(GetNoise(ff)) * m_fExponent[i];
            }
            // The amount removed is proportional to the square root of the base: for fResult =
            // 0.64 it is 0.8 times (1 - Square(1 - fResult2)).
            return fResult - (1 - Square(1 - fResult2)) * ((float)Math.Sqrt(Math.Abs(fResult)));
        }

        /// <summary>
        /// Like fBm but sums absolute noise, so every term is non-negative before clamping.
        /// </summary>
        public float Turbulence(float[] f, float fOctaves) {
            int i;

            float fResult = 0f;

            for (i = 0; i < m_nDimensions; i++)
                Turbulence_fTemp[i] = f[i];

            for (i = 0; i < fOctaves; i++) {
                fResult += Math.Abs(GetNoise(Turbulence_fTemp)) * m_fExponent[i];
                for (int j = 0; j < m_nDimensions; j++)
                    Turbulence_fTemp[j] *= m_fLacunarity;
            }

            // Attenuate the final octave.
            fOctaves -= (int)fOctaves;
            if (fOctaves > DELTA)
                fResult += fOctaves * Math.Abs(GetNoise(Turbulence_fTemp) * m_fExponent[i]);

            return Clamp(-.99999f, .99999f, fResult);
        }

        /// <summary>
        /// Multiplies factors of noise times weight plus fOffset, starting from 1 instead of
        /// summing, so a factor near zero silences the whole point.
        /// </summary>
        public float Multifractal(float[] f, float fOctaves, float fOffset) {
            int i;

            float fResult = 1.0f;

            for (i = 0; i < m_nDimensions; i++)
                Multifractal_fTemp[i] = f[i];

            for (i = 0; i < fOctaves; i++) {
                fResult *= GetNoise(Multifractal_fTemp) * m_fExponent[i] + fOffset;
                for (int j = 0; j < m_nDimensions; j++)
                    Multifractal_fTemp[j] *= m_fLacunarity;
            }

            // Attenuate the final octave.
            fOctaves -= (int)fOctaves;
            if (fOctaves > DELTA)
                fResult *= fOctaves * (GetNoise(Multifractal_fTemp) * m_fExponent[i] + fOffset);

            return Clamp(-.99999f, .99999f, fResult);
        }

        /// <summary>
        /// Octave 0 samples the caller's point directly with weight 1; each later term is
        /// multiplied by the running result, so detail grows where the value is already large and
        /// vanishes where it is zero.
        /// </summary>
        public float Heterofractal(float[] f, float fOctaves, float fOffset) {
            int i;

            float fResult = GetNoise(f) + fOffset;

            for (i = 0; i < m_nDimensions; i++)
                Heterofractal_fTemp[i] = f[i] * m_fLacunarity;

            for (i = 1; i < fOctaves; i++) {
                fResult += (GetNoise(Heterofractal_fTemp) + fOffset) * m_fExponent[i] * fResult;
                for (int j = 0; j < m_nDimensions; j++)
                    Heterofractal_fTemp[j] *= m_fLacunarity;
            }

            // Attenuate the final octave.
            fOctaves -= (int)fOctaves;
            if (fOctaves > DELTA)
                fResult += fOctaves * (GetNoise(Heterofractal_fTemp) + fOffset) * m_fExponent[i] * fResult;

            return Clamp(-.99999f, .99999f, fResult);
        }

        /// <summary>
        /// Octave 0's weighted value is the first weight; each later signal is scaled by that
        /// weight, which is capped at 1 and then multiplied by fGain times the signal, so detail
        /// fades after weak octaves.
        /// </summary>
        public float HybridMultifractal(float[] f, float fOctaves, float fOffset, float fGain) {
            int i;

            float fResult = (GetNoise(f) + fOffset) * m_fExponent[0];
            float fWeight = fResult;

            for (i = 0; i < m_nDimensions; i++)
                HybridMultifractal_fTemp[i] = f[i] * m_fLacunarity;

            for (i = 1; i < fOctaves; i++) {
                if (fWeight > 1)
                    fWeight = 1f;

                float fSignal = (GetNoise(HybridMultifractal_fTemp) + fOffset) * m_fExponent[i];
                fResult += fWeight * fSignal;
                fWeight *= fGain * fSignal;
                for (int j = 0; j < m_nDimensions; j++)
                    HybridMultifractal_fTemp[j] *= m_fLacunarity;
            }

            // Attenuate the final octave.
            fOctaves -= (int)fOctaves;
            if (fOctaves > DELTA) {
                if (fWeight > 1)
                    fWeight = 1;

                float fSignal = (GetNoise(HybridMultifractal_fTemp) + fOffset) * m_fExponent[i];
                fResult += fOctaves * fWeight * fSignal;
            }

            return Clamp(-.99999f, .99999f, fResult);
        }

        /// <summary>
        /// Doubles the point, shapes octave 0 with SquareWithSign and adds octaves 1 to 11 at their
        /// table weights, then folds and reshapes the sum exactly as fBmTest does.
        /// </summary>
        public float RidgedMultifractal(float[] f, float fOctaves, float fOffset, float fGain) {
            int i = 0;

            for (; i < m_nDimensions; i++)
                RidgedMultifractal_fTemp[i] = f[i]*2f;

            
            float fResult = SquareWithSign( GetNoise(RidgedMultifractal_fTemp));
            for (i = 1; i < 12; i++) {
                for (int j = 0; j < m_nDimensions; j++)
                    RidgedMultifractal_fTemp[j] *= m_fLacunarity;
                fResult += GetNoise(RidgedMultifractal_fTemp) * m_fExponent[i];
            }

            while (Math.Abs(fResult) > 1f) {
                if (fResult > 0)
                    fResult = 2f - fResult;
                else
                    fResult = -2f - fResult;
            }

            if (fResult <= 0f)
                fResult = -(float)Math.Pow(-fResult, .7);
            else
                fResult = (float)Math.Pow(fResult, 1.0 + (double)GetNoise(RidgedMultifractal_fTemp) *fResult);

            return fResult;
        }


    }
}
