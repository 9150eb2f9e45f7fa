/*
 * Percent-encodes and decodes strings by the URI data rules of System.Uri.
 */
using System;
using UnityEngine;

public static class StringExtension
{
	public static string Escape(this string s)
	{
		return Uri.EscapeDataString(s);
	}
	public static string Unescape(this string s)
	{
		return Uri.UnescapeDataString(s);
	}

}
