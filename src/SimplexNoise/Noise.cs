/*
 * Generates 16×16 grids of noise values for a chunk on the GPU. The constructor binds the seed and
 * the permutation and simplex tables to the compute shader once. Each calc call then binds a fresh
 * output buffer, the chunk's world origin, a per-layer constant and a config's k, b and q,
 * dispatches the kernel and reads the values back into a row-major 2D array. height, soil and
 * grassPeak combine calc results using the configs stored by the setters, so those setters must
 * run first; otherwise the configs hold their default struct values.
 */
using UnityEngine;

namespace SimplexNoise{
    /// <summary>
    /// k is half the range and b is its midpoint: max 10 and min -10 give k = 10 and b = 0; the
    /// constructor takes max before min.
    /// </summary>
    public struct NoiseConfigError {
        public float q;
        public float k;
        public float b;

        public NoiseConfigError (float max, float min, float q) {
            this.q = q;
            k = (max-min)/2;
            b = (max+min)/2;
        }
    }

    public struct NoiseConfig{
        public float q;
        public float k;
        public float b; 
        public NoiseConfigError e;
        /// <summary>
        /// Takes min before max, unlike NoiseConfigError: min 60 and max 100 give k = 20 and b =
        /// 80.
        /// </summary>
        public NoiseConfig (float min, float max, float q, float eMin, float eMax, float eQ) {
            this.q = q;
            k = (max-min)/2;
            b = (max+min)/2;
            e = new NoiseConfigError(eMax, eMin, eQ);
        }
    }

	public class Noise
	{
		private ComputeShader computeShader;
        private int kernal;
        
        private float seed;

        /// <summary>
        /// Each layer passes a different entry as arg2, so layers built from the same seed come out
        /// different.
        /// </summary>
        private readonly float[] SEED_RANDOM_CONSTANT = new [] {0.6F, -3.1415925F, 54.782F, -1428.57F, 333.35F, 6.6F, -52.6338F, 332.976F, -5.4128F, -8.766165F, 93.139F, 3528.17F, 644.157F};
        private NoiseConfig config_height1;
        private NoiseConfig config_height2;
        private NoiseConfig config_height3;
        private NoiseConfig config_precipitation;
        private NoiseConfig config_soil;
        private NoiseConfig config_grassPeak;

        public Noise (float seed, ComputeShader computeShader) {
            this.seed = seed;
            this.computeShader = computeShader;
            kernal = computeShader.FindKernel("CSMain");
            computeShader.SetFloat("arg1", seed);

            // Each table byte is stored in every fourth int, with zeros between, to match the
            // 16-byte stride that shader constant arrays give each element.
            int[] perm = new int[SimplexNoise.perm.Length * 4];
            int[] simplex = new int[SimplexNoise.simplex.Length * 4];

            int index = 0;
            foreach (byte value in SimplexNoise.perm) {
                perm[index] = value;
                index += 4;
            }

            index = 0;
            foreach (byte value in SimplexNoise.simplex) {
                simplex[index] = value;
                index += 4;
            }

            computeShader.SetInts("perm", perm);
            computeShader.SetInts("simplex", simplex);
        }
        
        public void setConfig_height1 (NoiseConfig config) {
            config_height1 = config;
        }   

        public void setConfig_height2 (NoiseConfig config) {
            config_height2 = config;
        }

        public void setConfig_height3 (NoiseConfig config) {
            config_height3 = config;
        }    

        public void setConfig_precipitation (NoiseConfig config) {
            config_precipitation = config;
        }

        public void setConfig_soil (NoiseConfig config) {
            config_soil = config;
        }        

        public void setConfig_grassPeak (NoiseConfig config) {
            config_grassPeak = config;
        }     

        public float[,] calc (NoiseConfig config, float arg, int cx, int cz) {
            // One float per column of the 16×16 chunk; the buffer is created and released on every
            // call.
            ComputeBuffer cb = new ComputeBuffer (16 * 16, sizeof(float));
            computeShader.SetBuffer (kernal, "Result", cb);

            // Chunk indices become the world coordinates of the chunk's corner: cx = -2 gives x0 =
            // -32.
            computeShader.SetFloat("x0", cx * 16);
            computeShader.SetFloat("z0", cz * 16);
            computeShader.SetFloat("arg2", arg);

            computeShader.SetFloat ("k", config.k);
			computeShader.SetFloat ("b", config.b);
            computeShader.SetFloat ("q", config.q);

            computeShader.Dispatch (kernal, 4, 4, 1); //In a shader with numthreads = [x, y, z], dispathc(k, l, m) assign k*l*m number of shader to calculate the task. 

            float[] data = new float[16 * 16];
            // GetData waits for the dispatch to finish before copying.
            cb.GetData(data);
            cb.Release();

            float[,] result = new float[16 , 16];

            for (int row = 0; row < 16; ++row) {
                for (int col = 0; col < 16; ++col) {
                    // The flat buffer is read row-major, at index row*16 + col.
                    result[row,col] = data[row*16 + col];
                }
            }

            return result;
        }

        /// <summary>
        /// Same as the overload above, but takes an error-layer config.
        /// </summary>
        public float[,] calc (NoiseConfigError config, float arg, int cx, int cz) {
            ComputeBuffer cb = new ComputeBuffer (16 * 16, sizeof(float));
            computeShader.SetBuffer (kernal, "Result", cb);

            computeShader.SetFloat("x0", cx * 16);
            computeShader.SetFloat("z0", cz * 16);
            computeShader.SetFloat("arg2", arg);

            computeShader.SetFloat ("k", config.k);
			computeShader.SetFloat ("b", config.b);
            computeShader.SetFloat ("q", config.q);

            computeShader.Dispatch (kernal, 4, 4, 1); //In a shader with numthreads = [x, y, z], dispathc(k, l, m) assign k*l*m number of shader to calculate the task. 

            float[] data = new float[16 * 16];
            cb.GetData(data);
            cb.Release();

            float[,] result = new float[16 , 16];

            for (int row = 0; row < 16; ++row) {
                for (int col = 0; col < 16; ++col) {
                    result[row,col] = data[row*16 + col];
                }
            }

            return result;
        }


		public float[,] height (int cx, int cz) {
			float[,] height1 = calc(config_height1, SEED_RANDOM_CONSTANT[0], cx, cz);
			float[,] height2 = calc(config_height2, SEED_RANDOM_CONSTANT[1], cx, cz);
			float[,] height3 = calc(config_height3, SEED_RANDOM_CONSTANT[2], cx, cz);

			float[,] result = new float[16,16];
			for (int row = 0; row < 16; ++row) {
				for (int col = 0; col < 16; ++col) {
					// The three layers are summed per column and clamped to 0..255.
					result[row,col] = Mathf.Clamp(height1[row,col] + height2[row,col] + height3[row,col], 0, 255);
				}
			}
			return result;
		}
        
        public float[,] soil(int cx, int cz) {
            float[,] result = calc(config_soil, SEED_RANDOM_CONSTANT[4], cx, cz);
            float[,] eError = calc(config_soil.e, SEED_RANDOM_CONSTANT[5], cx, cz);

            for (int row = 0; row < result.GetLength(0); ++row) {
                for (int col = 0; col < result.GetLength(1); ++col) {
                    // Adding the error layer perturbs the soil value, and the clamp keeps it
                    // within 0..1.
                    result[row,col] = Mathf.Clamp(result[row,col] + eError[row,col], 0, 1);
                }
            }

            return result;
        }

        public float[,] grassPeak(int cx, int cz) {
            float[,] result = calc(config_grassPeak, SEED_RANDOM_CONSTANT[4], cx, cz);
            float[,] eError = calc(config_grassPeak.e, SEED_RANDOM_CONSTANT[5], cx, cz);

            for (int row = 0; row < result.GetLength(0); ++row) {
                for (int col = 0; col < result.GetLength(1); ++col) {
                    // Unlike soil, this sum is not clamped.
                    result[row,col] = result[row,col] + eError[row,col];
                }
            }
            return result;
        }
	}
}
