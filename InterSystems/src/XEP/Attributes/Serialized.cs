/*
 * Declares an empty marker attribute that carries no data of its own.
 */
using System;

namespace InterSystems.XEP.Attributes {
  /// <summary>
  /// At most once per property or field, and not inherited by overriding members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false, Inherited = false)]
  public class Serialized : Attribute{
  }
}
