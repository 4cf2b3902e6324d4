/*
 * Declares a serializable command type that adds no members to PtlCommand.
 */
using System;
using Commands;

namespace NoOpOperations
{
	[Serializable]
	internal class NoOpOperation : PtlCommand
	{
	}
}
