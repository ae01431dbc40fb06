/*
 * Plain exception type whose only constructor passes its message to Exception.
 */
using System;

namespace ElveTec.Hardware {
	public class D2XXException : Exception {
		public D2XXException(string Message)
			: base(Message) {
		}
	}
}
