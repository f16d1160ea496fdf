/*
 * Sealed subclass that passes the given instance type unchanged to its base constructor.
 */
using System;

using QualeVel.Internals;
using Android.Util;

namespace QualeVel {
	public sealed class SynelixLogger : SynelixLoggerBase {
		public SynelixLogger (Type usingInstanceType) : base (usingInstanceType) { }

		public static void InitOnAppStart (string app_tag) {
		}
	}
}
