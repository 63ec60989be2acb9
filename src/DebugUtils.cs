/*
 * Assert that throws a bare Exception when false; calls exist only in DEBUG builds.
 */
using System;
using System.Diagnostics;

public class DebugUtils {
	[Conditional("DEBUG")]
	static public void Assert(bool condition) {
		if (!condition) {
			throw new Exception();
		}
	}
}
