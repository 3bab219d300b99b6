/*
 * Serializes objects into XElement trees and back by reflection. Serialize takes the first
 * strategy that fits: a registered string converter or IConvertible writes the element text; then
 * the byte[] converter; then a converter constructed for an array, List<> or
 * SerializableDictionary<,>. Any other object has each own property and field written, as an
 * attribute when the value converts to a string and its runtime type equals the declared type,
 * otherwise as a child element. Deserialize reverses this and takes the runtime type from the Type
 * attribute in namespace "x". Static concurrent caches of members, resolved types and constructed
 * converters are shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	public class XElementSerializer : IXElementSerializer
	{
		/// <summary>
		/// Ordered, unfiltered member lists keyed by the type's full name. The context filter is
		/// applied on each call, so instances with different contexts can share this cache.
		/// </summary>
		private static readonly ConcurrentDictionary<string, List<MemberInfo>> Members = new ConcurrentDictionary<string, List<MemberInfo>>();

		/// <summary>
		/// Names resolved by GetType; a failed lookup is not stored, so it is retried on the next
		/// call.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

		/// <summary>
		/// One converter per closed array or generic type, built by reflection on first use and
		/// reused by both Serialize and Deserialize.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, ICustomXElementConverter> ConstructedCustomXElementConverters = new ConcurrentDictionary<Type, ICustomXElementConverter>();

		/// <summary>
		/// Optional filter that decides which members are written and read; when it is null, every
		/// own member is kept.
		/// </summary>
		private readonly ISerializationContext _context;

		private const string Type = "Type";

		/// <summary>
		/// Checked before the IConvertible path, so these converters win for the listed types;
		/// TimeSpan and Guid are not IConvertible and are written as text only through this table.
		/// </summary>
		private static readonly Dictionary<Type, ICustomStringConverter> CustomStringConverters = new Dictionary<Type, ICustomStringConverter>
		{
			{ typeof (TimeSpan), new CustomTimeSpanToStringConverter() },
			{ typeof (DateTime), new CustomDateTimeToStringConverter() },
			{ typeof (System.Guid), new CustomGuidToStringConverter() },
			{ typeof (string), new CustomStringToStringConverter() }
		};

		private static readonly Dictionary<Type, ICustomXElementConverter> CustomXElementConverters = new Dictionary<Type, ICustomXElementConverter>
		{
			{ typeof(byte[]), new CustomByteArrayToXElementConverter() }
		};

		/// <summary>
		/// Maps an open generic type to its open converter type, which is closed with the target's
		/// type arguments when first needed.
		/// </summary>
		private static readonly Dictionary<Type, Type> GenericCustomXElementConverters = new Dictionary<Type, Type>
		{
			{typeof(List<>), typeof(CustomListToXElementConverter<>)},
			{typeof (SerializableDictionary<,>), typeof (CustomSerializableDictionaryToXElementConverter<,>)}
		};

		#region Constructors

		public XElementSerializer() : this(null)
		{
		}

		public XElementSerializer(ISerializationContext context)
		{
			_context = context;
		}
		#endregion

		#region Utils

		/// <summary>
		/// A null obj throws here because its runtime type is read.
		/// </summary>
		internal static bool IsObjectConvertibleToString(object obj)
		{
			return IsObjectConvertibleToString(obj.GetType());
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the CustomXElementConverters check limits only the
		/// string-converter test and any IConvertible type returns true; for example, int and
		/// TimeSpan give true and byte[] gives false.
		/// </summary>
		internal static bool IsObjectConvertibleToString(Type type)
		{
			// Сложные по структуре объекты могут реализовывать и IConvertible
			// Этот метод может возвращать false даже когда объект приводим к строке
			// в том случае, когда объект по сложной структуре соответствует
			// какому-либо сериализатору из CustomXElementConverters
			return (typeof(IConvertible).IsAssignableFrom(type) || CustomStringConverters.ContainsKey(type) && !CustomXElementConverters.ContainsKey(type));
		}

		/// <summary>
		/// Tries the registered converter, then IConvertible, then byte[] as Base64; any other type
		/// yields null.
		/// </summary>
		internal static string ConvertObjectToString(object obj)
		{
			var type = obj.GetType();
			ICustomStringConverter custom;

			if (CustomStringConverters.TryGetValue(type, out custom))
				return custom.ConvertStraight(obj);

			var convertible = obj as IConvertible;
			if (convertible != null)
			{
				// An enum value with a name is written as that name, while a value with none, such
				// as a flags combination or a bare number like 42, is written as its underlying
				// number so that Enum.Parse can read it back.
				if (convertible is Enum)
				{
					if (Enum.IsDefined(type, obj))
						return Convert.ToString(obj, CultureInfo.InvariantCulture);

					var utype = Enum.GetUnderlyingType(type);
					return Convert.ChangeType(obj, utype, CultureInfo.InvariantCulture).ToString();
				}

				return Convert.ToString(obj, CultureInfo.InvariantCulture);
			}

			var buffer = obj as byte[];
			return (buffer != null) ? Convert.ToBase64String(buffer, Base64FormattingOptions.None) : null;
		}

		/// <summary>
		/// Reverses ConvertObjectToString for registered and IConvertible types and returns null
		/// for anything else, byte[] included.
		/// </summary>
		internal static object ConvertStringToObject(string str, Type type)
		{
			ICustomStringConverter custom;

			if (CustomStringConverters.TryGetValue(type, out custom))
				return custom.ConvertBackward(str);

			if (typeof(IConvertible).IsAssignableFrom(type))
			{
				if (type.IsEnum)
					return Enum.Parse(type, str);
				// ReSharper disable AssignNullToNotNullAttribute
				return Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
				// ReSharper restore AssignNullToNotNullAttribute
			}

			return null;
		}

		private static Type GetType(string typeName)
		{
			Type type;

			if (!Types.TryGetValue(typeName, out type))
			{
				type = GetTypeInternal(typeName);
				if (type != null)
					Types[typeName] = type;
			}

			return type;
		}

		/// <summary>
		/// Type.GetType with a bare name searches only the calling assembly and the core library,
		/// and Serialize writes names without an assembly, so every loaded assembly is searched too
		/// and the first match wins.
		/// </summary>
		private static Type GetTypeInternal(string typeName)
		{
			var type = System.Type.GetType(typeName);
			if (type != null) return type;

			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in assemblies)
			{
				type = assembly.GetType(typeName);
				if (type != null) return type;
			}

			return null;
		}

		#endregion

		#region Serialization

		public object Deserialize(XElement element, Type clrType)
		{
			// A Type attribute overrides clrType, so a derived runtime type recorded by Serialize
			// is rebuilt rather than the declared member type.
			var typeAttribute = element.Attribute(XName.Get(Type, "x"));
			var type = clrType;
			if (typeAttribute != null)
			{
				type = GetType(typeAttribute.Value);
			}
			ICustomXElementConverter custom;

			// Unlike in Serialize, the structured converters are checked here before the string
			// conversion.
			if (CustomXElementConverters.TryGetValue(type, out custom))
				return custom.ConvertBackward(element, this);

			if (CustomStringConverters.ContainsKey(type) || typeof(IConvertible).IsAssignableFrom(type))
				return ConvertStringToObject(element.Value, type);

			Type converterDefinitionType;

			// An array gets a CustomArrayToXElementConverter closed over its element type; byte[]
			// does not reach this branch because its registered converter matched above.
			if (type.IsArray)
			{
				ICustomXElementConverter constructedConverter;

				if (!ConstructedCustomXElementConverters.TryGetValue(type, out constructedConverter))
				{
					constructedConverter = (ICustomXElementConverter)Activator.CreateInstance(typeof(CustomArrayToXElementConverter<>).MakeGenericType(type.GetElementType()));
					ConstructedCustomXElementConverters[type] = constructedConverter;
				}

				return constructedConverter.ConvertBackward(element, this);
			}

			// A List<T> or SerializableDictionary<K,V> gets its converter closed with the same
			// arguments; for example, List<int> builds CustomListToXElementConverter<int>.
			if (((type.IsConstructedGenericType && GenericCustomXElementConverters.TryGetValue(type.GetGenericTypeDefinition(), out converterDefinitionType)) ||
				(type.IsArray && GenericCustomXElementConverters.TryGetValue(type.GetElementType(), out converterDefinitionType))))
			{
				ICustomXElementConverter constructedConverter;

				if (!ConstructedCustomXElementConverters.TryGetValue(type, out constructedConverter))
				{
					constructedConverter = (ICustomXElementConverter)Activator.CreateInstance(converterDefinitionType.MakeGenericType(type.GetGenericArguments()));
					ConstructedCustomXElementConverters[type] = constructedConverter;
				}

				return constructedConverter.ConvertBackward(element, this);
			}

			// Any other type needs a parameterless constructor; its members are then filled from
			// the element.
			var target = Activator.CreateInstance(type);
			Deserialize(element, target);

			return target;
		}

		/// <summary>
		/// Fills an existing object: attributes carry string-convertible values, and child elements
		/// are deserialized recursively with the member's declared type as the fallback. Both are
		/// matched by local name only, and names that match no member are ignored.
		/// </summary>
		public void Deserialize(XElement serialized, object target)
		{
			var members = GetOwnMembers(target).ToDictionary(x => x.Name);

			foreach (var attribute in serialized.Attributes())
			{
				var memberName = attribute.Name.LocalName;
				if (members.ContainsKey(memberName))
				{
					var member = members[memberName];
					var type = (member as PropertyInfo)?.PropertyType ?? (member as FieldInfo)?.FieldType;
					if (type != null)
					{
						var memberValue = ConvertStringToObject(attribute.Value, type);
						SetMemberValue(target, member, memberValue);
					}
				}
			}

			foreach (var memberElement in serialized.Elements())
			{
				var memberName = memberElement.Name.LocalName;
				if (members.ContainsKey(memberName))
				{
					var member = members[memberName];
					var type = (member as PropertyInfo)?.PropertyType ?? (member as FieldInfo)?.FieldType;
					if (type != null)
					{
						var memberValue = Deserialize(memberElement, type);
						SetMemberValue(target, member, memberValue);
					}
				}
			}
		}

		/// <summary>
		/// Without a Type attribute there is no type to build, so null is returned.
		/// </summary>
		public object Deserialize(XElement element)
		{
			var typeAttribute = element.Attribute(XName.Get(Type, "x"));
			if (typeAttribute != null)
			{

				var type = GetType(typeAttribute.Value);
				return Deserialize(element, type);
			}
			return null;
		}

		/// <summary>
		/// The root is named Object and always carries type info, so Deserialize(XElement) can
		/// rebuild it.
		/// </summary>
		public XElement Serialize(object obj)
		{
			var element = new XElement("Object");
			Serialize(obj, element);
			return element;
		}

		public void Serialize(object obj, XElement target, bool includeTypeInfo = true)
		{
			var clrType = obj.GetType();

			// An existing Type attribute is not added twice; callers pass false when the declared
			// type already equals the runtime type.
			if (includeTypeInfo && target.Attribute(XName.Get(Type, "x")) == null)
			{
				// FullName carries no assembly, which is why reading searches all loaded
				// assemblies.
				string typeName = clrType.FullName;
				target.Add(new XAttribute(XName.Get(Type, "x"), typeName));
			}
			ICustomStringConverter custom;

			if (CustomStringConverters.TryGetValue(clrType, out custom))
			{
				target.Value = custom.ConvertStraight(obj);
				return;
			}

			if (obj is IConvertible)
			{
				target.Value = ConvertObjectToString(obj);
				return;
			}

			ICustomXElementConverter customX;

			if (CustomXElementConverters.TryGetValue(clrType, out customX))
			{
				customX.ConvertStraight(obj, target, this);
				return;
			}

			if (clrType.IsArray)
			{
				ICustomXElementConverter constructedConverter;

				if (!ConstructedCustomXElementConverters.TryGetValue(clrType, out constructedConverter))
				{
					constructedConverter = (ICustomXElementConverter)Activator.CreateInstance(typeof(CustomArrayToXElementConverter<>).MakeGenericType(clrType.GetElementType()));
					ConstructedCustomXElementConverters[clrType] = constructedConverter;
				}

				constructedConverter.ConvertStraight(obj, target, this);
				return;
			}

			Type converterDefinitionType;

			if (clrType.IsConstructedGenericType && GenericCustomXElementConverters.TryGetValue(clrType.GetGenericTypeDefinition(), out converterDefinitionType))
			{
				ICustomXElementConverter constructedConverter;

				if (!ConstructedCustomXElementConverters.TryGetValue(clrType, out constructedConverter))
				{
					constructedConverter = (ICustomXElementConverter)Activator.CreateInstance(converterDefinitionType.MakeGenericType(clrType.GetGenericArguments()));
					ConstructedCustomXElementConverters[clrType] = constructedConverter;
				}

				constructedConverter.ConvertStraight(obj, target, this);
				return;
			}

			// Each filtered member, sorted by name, is written. A null value is written neither
			// way, so on read that member keeps whatever the constructor set.
			foreach (var member in GetOwnMembers(obj))
			{
				object memberValue = (member as PropertyInfo)?.GetValue(obj) ?? (member as FieldInfo)?.GetValue(obj);

				var typeMember = (member as PropertyInfo)?.PropertyType ?? (member as FieldInfo)?.FieldType;
				if (memberValue != null)
				{
					// The exact type match lets the attribute be read back with the declared type;
					// an object-typed member holding an int, for example, becomes an element with
					// a Type attribute.
					if (IsObjectConvertibleToString(memberValue) && typeMember == memberValue.GetType())
					{
						target.Add(new XAttribute(member.Name, ConvertObjectToString(memberValue)));
					}
					else
					{
						var element = new XElement(member.Name);
						Serialize(memberValue, element, typeMember != memberValue.GetType());
						target.Add(element);
					}
				}
			}
		}

		#endregion

		#region Misc

		private static void SetMemberValue(object obj, MemberInfo member, object memberValue)
		{
			var field = member as FieldInfo;
			field?.SetValue(obj, memberValue);

			// A property without a setter, such as a computed one, is left as it is.
			var property = member as PropertyInfo;
			if (property?.CanWrite == true)
				property.SetValue(obj, memberValue);
		}

		/// <summary>
		/// The full list is built once per type name. The context filter is applied lazily on each
		/// call.
		/// </summary>
		private IEnumerable<MemberInfo> GetOwnMembers(object obj)
		{
			var key = obj.GetType().FullName;
			List<MemberInfo> members;

			if (!Members.TryGetValue(key, out members))
			{
				var props = GetOwnProperties(obj);
				var fields = GetOwnFields(obj);

				// ReSharper disable once PossibleMultipleEnumeration
				members = props.OfType<MemberInfo>().Concat(fields)
					// ReSharper disable once PossibleMultipleEnumeration
					.OrderBy(x => x.Name)
					.ToList();
				Members[key] = members;
			}

			return members.Where(x => _context?.NeedSerialize(x) ?? true);
		}

		private static IEnumerable<PropertyInfo> GetOwnProperties(object obj)
		{
			// Indexers take arguments and are not serialized.
			return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.Where(x => x.GetIndexParameters().Length == 0);
		}

		/// <summary>
		/// These flags include inherited public and protected members but not private members
		/// declared in base types.
		/// </summary>
		private static IEnumerable<FieldInfo> GetOwnFields(object obj)
		{
			// Compiler-generated backing fields are left out; their properties stand for them.
			return obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.Where(x => !x.IsDefined(typeof(CompilerGeneratedAttribute), false));
		}

		#endregion
	}
}
