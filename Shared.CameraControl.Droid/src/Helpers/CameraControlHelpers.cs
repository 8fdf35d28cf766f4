/*
 * Provides process-wide permission-pending flags and an integer tolerance check. The flags are
 * static and start false, so every caller in the process reads and changes the same three values.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using AndroidX.DocumentFile.Provider;
using Java.Util;
using Shared.CameraControl.Droid.Enums;
using Shared.CameraControl.Models;
using Android.App;
using Android;
using Environment = Android.OS.Environment;
using Console = System.Console;

namespace Shared.CameraControl.Droid.Helpers
{
    public static class CameraControlHelpers
    {
        public static bool IsPermissionForCameraPending = false;
        public static bool IsPermissionForAudioRecordPending = false;
        public static bool IsPermissionForWriteExternalStoragePending = false;

        /// <summary>
        /// Compares by absolute difference, and the tolerance bound is inclusive. For example,
        /// current 28, requested 30 and tolerance 2 gives 2 &lt;= 2, which is true. A tolerance of
        /// 0 demands exact equality.
        /// </summary>
        public static bool IsIntNearby(int currentValue, int requestedValue, int tolerance)
        {
            return Math.Abs(currentValue - requestedValue) <= tolerance;
        }
    }
}
