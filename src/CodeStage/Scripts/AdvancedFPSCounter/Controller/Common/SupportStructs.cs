using System.Runtime.CompilerServices;

namespace CodeStage.AdvancedFPSCounter
{
    using Labels;
    using UnityEngine;

    /// <summary>
    /// Defines the color level of the FPS: good, warning or critical.
    /// </summary>
    public enum FPSLevel: byte
    {
#pragma warning disable 1591
        /// <summary>
        /// This enum is backed by a byte, and Normal (0) is the default.
        /// </summary>
        Normal,
        Warning,
        Critical
#pragma warning restore 1591
    }

    /// <summary>
    /// Defines how the FPS Counter should operate.
    /// </summary>
    public enum OperationMode: byte
    {
#pragma warning disable 1591
        /// <summary>
        /// Disabled is 0, so an unset OperationMode is Disabled.
        /// </summary>
        Disabled,
        Background,
        Normal
#pragma warning restore 1591
    }

    namespace Labels
    {
        /// <summary>
        /// Defines default anchor for label.
        /// </summary>
        public enum LabelAnchor: byte
        {
#pragma warning disable 1591
            /// <summary>
            /// This enum is byte-backed, and the values are not laid out as a grid: UpperCenter is
            /// 4 and LowerCenter is 5, after the corners.
            /// </summary>
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight,
            UpperCenter,
            LowerCenter
#pragma warning restore 1591
        }
    }
}
