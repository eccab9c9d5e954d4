/*
 * An attribute for enum members that attaches a class type and an optional file name, later read
 * back from an enum value by reflection. GetFileName and GetClassType both call Retrieve, which
 * finds the enum field named by the value's ToString and takes its first EnumClassValue. Both
 * return null when the member has no such attribute.
 */
using System;
using System.Reflection;

public class EnumClassValue : Attribute
{
	protected string _fileName;
	protected Type _classType;
	
	public EnumClassValue(Type classType, string fileName)
	{
		// The name is stored in lowercase, so "Items" is read back as "items"; a null name throws
		// here.
		_fileName = fileName.ToLower();
		_classType = classType;
	}
	
	public EnumClassValue(Type classType)
	{
		_fileName = string.Empty;
		_classType = classType;
	}
	
	public EnumClassValue()
	{
	}
	
	public string FileName {
		get {
			return _fileName;
		}
	}
	
	public Type ClassType {
		get {
			return _classType;
		}
	}
	
	public static string GetFileName(Enum value)
	{
		string output = null;
		EnumClassValue eValue = null;
		
		if (Retrieve(value, out eValue)) {
			output = eValue.FileName;
		}
		
		return output;
	}
	
	public static Type GetClassType(Enum value)
	{
		Type output = null;
		EnumClassValue eValue = null;
		
		if (Retrieve(value, out eValue)) {
			output = eValue.ClassType;
		}
		
		return output;
	}
	
	private static bool Retrieve(Enum value, out EnumClassValue output)
	{
		output = null;
		Type type = value.GetType();
		FieldInfo info = type.GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
		EnumClassValue[] attribs = info.GetCustomAttributes(typeof(EnumClassValue), false) as EnumClassValue[];
		if (attribs.Length > 0) {
			output = attribs[0];
			return true;
		}
		return false;
	}
}
