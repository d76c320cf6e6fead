/*
 * Registers a named string-producing function in the page hooks' index container list.
 */
using Selmelio.Core;
using System;
using System.Reflection;
using Selmelio.Module.ChartJs;

namespace Selmelio.Module.Pages3.Views
{
    public static class IndexContainers
	{
		public static void Add(string name, Func<string> func) => Page.Hooks.IndexContainers.Add(name, func);
	}
}
