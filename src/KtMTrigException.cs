/*
 * Exception type for driver errors, carrying only a message.
 */
using System;

namespace Keysight.KtMTrig
{
	public class KtMTrigException : Exception
	{
		public KtMTrigException(string message) : base(message)
		{
		}
	}
}
