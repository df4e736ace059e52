// A stand-in for Unity's engine: there is no GPU here, so Dispatch runs the kernel CSMain of
// src/SimplexNoise/Noise.compute on the CPU, the same kernel written in C#, on the values set
// through SetFloat and SetInts, for every thread of the groups dispatched.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ComputeBuffer
    {
        internal readonly float[] data;
        internal readonly int stride;

        // The kernel writes element i at byte i * stride; GetData reads the bytes in order.
        public ComputeBuffer (int count, int stride) {
            data = new float[count * stride / sizeof (float)];
            this.stride = stride;
        }

        public void GetData (Array data) => Array.Copy (this.data, data, data.Length);

        public void Release () { }
    }

    public class ComputeShader
    {
        const float F4 = 0.309016994f, G4 = 0.138196601f;
        readonly Dictionary<string, float> floats = new Dictionary<string, float> ();
        readonly Dictionary<string, int[]> ints = new Dictionary<string, int[]> ();
        ComputeBuffer result;

        public int FindKernel (string name) => 0;
        public void SetFloat (string name, float val) => floats[name] = val;
        public void SetInts (string name, params int[] values) => ints[name] = values;
        public void SetBuffer (int kernelIndex, string name, ComputeBuffer buffer) => result = buffer;

        // [numthreads(4,4,1)]: thread id (x, y) writes Result[x * 16 + y].
        public void Dispatch (int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) {
            for (int x = 0; x < threadGroupsX * 4; x ++) {
                for (int y = 0; y < threadGroupsY * 4; y ++) {
                    float q = floats["q"];
                    result.data[(x * 16 + y) * result.stride / sizeof (float)] = floats["k"] * Snoise ((floats["x0"] + x) * q, (floats["z0"] + y) * q, floats["arg1"], floats["arg2"]) + floats["b"];
                }
            }
        }

        // The tables come laid out one value every fourth int, as SetInts fills a shader's int array.
        int P (int i) => ints["perm"][(i & 255) * 4];

        static float Grad (int h, float[] d) {
            h &= 31;
            float u = h < 24 ? d[0] : d[1], v = h < 16 ? d[1] : d[2], w = h < 8 ? d[2] : d[3];
            return ((h & 1) != 0 ? -u : u) + ((h & 2) != 0 ? -v : v) + ((h & 4) != 0 ? -w : w);
        }

        // 4D simplex noise in [-1, 1].
        float Snoise (params float[] p) {
            float s = (p[0] + p[1] + p[2] + p[3]) * F4;
            int[] i = new int[4];
            float[] d0 = new float[4];
            for (int a = 0; a < 4; a ++) {
                i[a] = Mathf.FloorToInt (p[a] + s);
            }
            float t0 = (i[0] + i[1] + i[2] + i[3]) * G4;
            for (int a = 0; a < 4; a ++) {
                d0[a] = p[a] - (i[a] - t0);
            }
            int c = (d0[0] > d0[1] ? 32 : 0) + (d0[0] > d0[2] ? 16 : 0) + (d0[1] > d0[2] ? 8 : 0) + (d0[0] > d0[3] ? 4 : 0) + (d0[1] > d0[3] ? 2 : 0) + (d0[2] > d0[3] ? 1 : 0);
            float n = 0;
            for (int corner = 0; corner < 5; corner ++) {
                int[] o = new int[4];
                float[] d = new float[4];
                float t = 0.6f;
                for (int a = 0; a < 4; a ++) {
                    o[a] = ints["simplex"][(c * 4 + a) * 4] >= 4 - corner ? 1 : 0;
                    d[a] = d0[a] - o[a] + corner * G4;
                    t -= d[a] * d[a];
                }
                if (t > 0) {
                    n += t * t * t * t * Grad (P (i[0] + o[0] + P (i[1] + o[1] + P (i[2] + o[2] + P (i[3] + o[3])))), d);
                }
            }
            return 27 * n;
        }
    }
}
