/*
 * Holds per-category asset counts and byte totals for one profiling sample, and can fill itself
 * with the difference between two samples. Gather zeroes the values through Reset.
 */
using System.Text;
using UnityEngine;

namespace BC
{
    public class SimpleResourceProfilerSample
    {
        public SimpleResourceProfilerSample()
        {
        }

        public int meshCount { get; set; }
        public int textureCount { get; set; }
        public int animationCount { get; set; }
        public int materialCount { get; set; }
        public int gameObjectCount { get; set; }

        /// <summary>
        /// Byte totals exist for four categories; game objects are only counted.
        /// </summary>
        public long meshBytes { get; set; }
        public long textureBytes { get; set; }
        public long animationBytes { get; set; }
        public long materialBytes { get; set; }

        public void Gather()
        {
            Reset();
        }

        public void Reset()
        {
            this.materialCount =
            this.animationCount =
            this.textureCount =
            this.meshCount =
            this.gameObjectCount =
            0;
            this.materialBytes  =
            this.animationBytes =
            this.textureBytes =
            this.meshBytes = 
            0;
        }

        /// <summary>
        /// Stores sample2 minus sample1 field by field: 10 textures, then 14, gives 4, and a drop
        /// gives a negative value.
        /// </summary>
        public void CalcDelta(SimpleResourceProfilerSample sample1, SimpleResourceProfilerSample sample2)
        {
            this.meshCount = sample2.meshCount - sample1.meshCount;
            this.textureCount = sample2.textureCount - sample1.textureCount;
            this.animationCount = sample2.animationCount - sample1.animationCount;
            this.materialCount = sample2.materialCount - sample1.materialCount;
            this.gameObjectCount = sample2.gameObjectCount - sample1.gameObjectCount;
            this.meshBytes = sample2.meshBytes - sample1.meshBytes;
            this.textureBytes = sample2.textureBytes - sample1.textureBytes;
            this.animationBytes = sample2.animationBytes - sample1.animationBytes;
            this.materialBytes = sample2.materialBytes - sample1.materialBytes;
        }

        /// <summary>
        /// Formats bytes as megabytes with two decimals: 1572864 bytes gives "1.50M".
        /// </summary>
        private string ToMB(long bytes)
        {
            return string.Format("{0:0.00}M", bytes / (1024f * 1024f));
        }

        public void Log(string context, StringBuilder output)
        {
        }


    }
}
