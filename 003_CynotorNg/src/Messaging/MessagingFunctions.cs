/*
 * Reflection helpers that resolve a member's wire name and read, write or create its value. Each
 * naming overload prefers the Name of CynotorFieldInfoAttribute; IeName otherwise falls back to
 * the member's type name, using the element type for CIEArray<> members, while FieldName falls
 * back to the member's own name. GetValue, SetValue and CreateInstance accept only FieldInfo or
 * PropertyInfo and throw ArgumentException for any other member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Cynotor.Ng.Messaging
{
	public static class MessagingFunctions
	{
		public static string IeName(PropertyDescriptor propertyInfo)
		{
			var fieldInfoAttr = propertyInfo.GetAttribute<CynotorFieldInfoAttribute>();
			if (fieldInfoAttr != null)
				return fieldInfoAttr.Name;
			var t = propertyInfo.PropertyType;
			// Example: a property typed CIEArray<CAddress> without the attribute yields
			// "CAddress", the name of the element type rather than of the array.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CIEArray<>) && t.GetGenericArguments().Length > 0)
				return t.GetGenericArguments()[0].Name;
			return t.Name;
		}

		public static string FieldName(PropertyDescriptor propertyInfo)
		{
			var fieldInfoAttr = propertyInfo.GetAttribute<CynotorFieldInfoAttribute>();
			if (fieldInfoAttr != null)
				return fieldInfoAttr.Name;
			return propertyInfo.Name;
		}

    	/// <summary>
    	/// Returns the first attribute of type T in the descriptor's collection, or null when none
    	/// is present; GetAttributes below yields every match lazily.
    	/// </summary>
    	public static T GetAttribute<T>(this PropertyDescriptor property) where T : Attribute
		{
			foreach (var attribute in property.Attributes)
			{
				if (attribute is T)
					return (T)attribute;
			}
			return null;
		}

    	public static IEnumerable<T> GetAttributes<T>(this PropertyDescriptor property) where T : Attribute
		{
			foreach (var attribute in property.Attributes)
			{
				if (attribute is T)
					yield return (T)attribute;
			}
		}

		public static string IeName(FieldInfo memberInfo)
		{
			var fieldInfoAttr = memberInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();
			if (fieldInfoAttr != null)
				return fieldInfoAttr.Name;
			var t = memberInfo.FieldType;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CIEArray<>) && t.GenericTypeArguments.Length > 0)
				return t.GenericTypeArguments[0].Name;
			return t.Name;
		}

		public static string FieldName(FieldInfo fieldInfo)
		{
			var fieldInfoAttr = fieldInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();
			if (fieldInfoAttr != null)
				return fieldInfoAttr.Name;
			return fieldInfo.Name;
		}

		/// <summary>
		/// Only fields and properties have a fallback; for other members without the attribute this path is
		/// reached with attribute null.
		/// </summary>
		public static string IeName(MemberInfo memberInfo)
		{
			var attribute = memberInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();

			if (attribute != null)
				return attribute.Name;

			// Fields go to the FieldInfo overload, which checks the attribute again and then falls
			// back to the field's type name.
			if (memberInfo.MemberType == MemberTypes.Field)
				return IeName(memberInfo as FieldInfo);

			if (memberInfo.MemberType == MemberTypes.Property)
			{
				var t = ((PropertyInfo)memberInfo).PropertyType;
				// Properties follow the same CIEArray<> element-type rule as the other IeName
				// overloads.
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CIEArray<>) && t.GenericTypeArguments.Length > 0)
					return t.GenericTypeArguments[0].Name;
				return t.Name;
			}

			return attribute.Name;
		}

		public static string FieldName(MemberInfo memberInfo)
		{
			var attribute = memberInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();

			if (attribute != null)
				return attribute.Name;

			return memberInfo.Name;
		}

		internal static object GetValue(this MemberInfo memberInfo, object source)
		{
			if (memberInfo is FieldInfo)
				return ((FieldInfo)memberInfo).GetValue(source);

			if (memberInfo is PropertyInfo)
				return ((PropertyInfo)memberInfo).GetValue(source, null);

			throw new ArgumentException("MemberInfo must be of type FieldInfo or PropertyInfo", "memberInfo");
		}

		internal static void SetValue(this MemberInfo memberInfo, object destination, object value)
		{
			if (memberInfo is FieldInfo)
				((FieldInfo)memberInfo).SetValue(destination, value);
			else if (memberInfo is PropertyInfo)
				((PropertyInfo)memberInfo).SetValue(destination, value, null);
			else
				throw new ArgumentException("MemberInfo must be of type FieldInfo or PropertyInfo", "memberInfo");
		}

		internal static object CreateInstance(this MemberInfo memberInfo)
		{
		// Activator.CreateInstance builds the member's declared type through its parameterless
		// constructor; abstract types, interfaces and types without such a constructor throw.
		if (memberInfo is FieldInfo)
			return Activator.CreateInstance(((FieldInfo)memberInfo).FieldType);

		if (memberInfo is PropertyInfo)
			return Activator.CreateInstance(((PropertyInfo)memberInfo).PropertyType);

		throw new ArgumentException("MemberInfo must be of type FieldInfo or PropertyInfo", "memberInfo");
		}
	}

}
