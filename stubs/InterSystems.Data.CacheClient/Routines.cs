/*
 * Stand-in for the server's routines and classes: the code that Connection.CallFunction, CallProcedure
 * and CallClassMethod run. Each is a static method marked [Routine(routine, tag)] in a loaded assembly
 * (this one, or a program's own that brings routines to the server).
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace InterSystems.Data.CacheClient
{
	public delegate object Routine(Session session, object[] args);

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class RoutineAttribute : Attribute
	{
		public readonly string Routine, Tag;
		public RoutineAttribute(string routine, string tag) { Routine = routine; Tag = tag; }
	}

	public static class Routines
	{
		static Dictionary<string, Dictionary<string, Routine>> table;

		static Routines() { AppDomain.CurrentDomain.AssemblyLoad += (s, e) => table = null; }

		static Dictionary<string, Dictionary<string, Routine>> Table()
		{
			if (table != null) return table;
			var t = new Dictionary<string, Dictionary<string, Routine>>();
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			foreach (var type in asm.IsDynamic ? Type.EmptyTypes : Types(asm))
				foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					foreach (RoutineAttribute a in m.GetCustomAttributes(typeof(RoutineAttribute), false))
					{
						if (!t.TryGetValue(a.Routine, out var tags)) t[a.Routine] = tags = new Dictionary<string, Routine>();
						tags[a.Tag] = (Routine)Delegate.CreateDelegate(typeof(Routine), m);
					}
			return table = t;
		}

		static Type[] Types(Assembly asm)
		{
			try { return asm.GetTypes(); } catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
		}

		public static object Call(Session session, string routine, string tag, object[] args)
		{
			if (!Table().TryGetValue(routine, out var tags)) throw new CacheError("<NOROUTINE>*" + routine);
			if (!tags.TryGetValue(tag, out var r)) throw new CacheError("<NOLINE>" + tag + "^" + routine);
			return r(session, args ?? new object[0]);
		}
	}
}
