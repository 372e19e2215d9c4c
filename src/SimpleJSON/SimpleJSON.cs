/*
 * Defines two enums: whether a JSON container is an array or an object, and whether text output is
 * compact or indented.
 */
using System;

namespace SimpleJSON
{
	public enum JSONContainerType { Array, Object }
	public enum JSONTextMode { Compact, Indent }
}
