/*
 * A reflection Binder that picks members by exact type equality rather than by conversion rules.
 * It considers generic method definitions only when generic arguments were supplied, and a null or
 * empty argument array counts as none. SelectMethod also requires a fixed return type and closes
 * generic definitions before comparing. Field binding uses the value's runtime type, and
 * ChangeType returns null on an invalid cast.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class ReflectionBinder : Binder
{
    private Type methodReturnType;
    private Type[] genericArguments;
    /// <summary>
    /// Only the two-argument constructor sets this. It decides whether candidates must be generic
    /// definitions or ordinary methods.
    /// </summary>
    private bool hasGenericArgument;

    public ReflectionBinder(Type methodReturnType)
    {
        this.methodReturnType = methodReturnType;
    }

    public ReflectionBinder(Type methodReturnType, Type[] genericArguments)
    {
        this.methodReturnType = methodReturnType;
        this.genericArguments = genericArguments;
        hasGenericArgument = genericArguments != null && genericArguments.Length > 0;
    }

    /// <summary>
    /// Returns the first field whose declared type equals the value's exact runtime type. A field
    /// typed as object or as a base type is not chosen for a derived value.
    /// </summary>
    public override System.Reflection.FieldInfo BindToField(System.Reflection.BindingFlags bindingAttr, System.Reflection.FieldInfo[] match, object value, System.Globalization.CultureInfo culture)
    {
        for (int i = 0; i < match.Length; i++)
        {
            FieldInfo field = match[i];
            if (field.FieldType.Equals(value.GetType()))
                return field;
        }
        return null;
    }

    public override System.Reflection.MethodBase BindToMethod(System.Reflection.BindingFlags bindingAttr, System.Reflection.MethodBase[] match, ref object[] args, System.Reflection.ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] names, out object state)
    {
        ParameterInfo[] parameters;

        // State stays null because ReorderArgumentArray does nothing and needs no state.
        state = null;
        for (int i = 0; i < match.Length; i++)
        {
            MethodBase method = match[i];
            // Skips generic definitions when no generic arguments were given, and skips ordinary
            // methods when they were. A definition is not closed here, so its parameters are
            // compared as declared.
            if (!hasGenericArgument && method.IsGenericMethodDefinition || hasGenericArgument && !method.IsGenericMethodDefinition)
                continue;
            parameters = method.GetParameters();
            if (args.Length == parameters.Length && FieldsMatch(parameters, args))
                return method;
        }

        return null;
    }

    /// <summary>
    /// Only InvalidCastException becomes null. Other Convert.ChangeType failures, such as
    /// FormatException or OverflowException, still propagate.
    /// </summary>
    public override object ChangeType(object value, System.Type type, System.Globalization.CultureInfo culture)
    {
        try
        {
            return Convert.ChangeType(value, type);
        }
        catch (InvalidCastException)
        {
            return null;
        }
    }

    /// <summary>
    /// Nothing to do, because BindToMethod never reorders arguments.
    /// </summary>
    public override void ReorderArgumentArray(ref object[] args, object state)
    {
    }

    public override System.Reflection.MethodBase SelectMethod(System.Reflection.BindingFlags bindingAttr, System.Reflection.MethodBase[] match, Type[] types, System.Reflection.ParameterModifier[] modifiers)
    {
        ParameterInfo[] parameters;
     
        Type[] genericArguments;

        for (int i = 0; i < match.Length; i++)
        {
            MethodBase mi = match[i];

            if (hasGenericArgument && !mi.IsGenericMethodDefinition || !hasGenericArgument && mi.IsGenericMethodDefinition)
                continue;
            if (hasGenericArgument)
            {
                genericArguments = mi.GetGenericArguments();
                // The candidate must declare exactly as many type parameters as were supplied.
                if (genericArguments.Length != this.genericArguments.Length)
                    continue;
            }
            // Constructors are not MethodInfo, so they skip the return-type check and are matched
            // on parameters alone.
            if (mi is MethodInfo)
            {
                MethodInfo method = (MethodInfo)mi;
                if (hasGenericArgument)
                    mi = method = method.MakeGenericMethod(this.genericArguments);
                if (!method.ReturnType.Equals(methodReturnType))
                    continue;
            }
            parameters = mi.GetParameters();
            if (TypesMatch(parameters, types))
                return mi;
        }
        return null;
    }

    public override System.Reflection.PropertyInfo SelectProperty(System.Reflection.BindingFlags bindingAttr, System.Reflection.PropertyInfo[] match, System.Type returnType, System.Type[] indexes, System.Reflection.ParameterModifier[] modifiers)
    {
        for (int i = 0; i < match.Length; i++)
        {
            PropertyInfo property = match[i];
            // A non-indexed property matches only an empty indexes array.
            if (property.PropertyType.Equals(returnType) && TypesMatch(property.GetIndexParameters(), indexes))
                return property;
        }

        return null;
    }

    /// <summary>
    /// Matches arguments by their runtime types. A null argument fits only a parameter whose type
    /// is not a value type, so it fails for Nullable&lt;T&gt; parameters. A non-null argument must
    /// have exactly the parameter's type, so an int does not match a long or object parameter.
    /// </summary>
    private bool FieldsMatch(ParameterInfo[] parameters, object[] args)
    {
        int params_length = parameters.Length;
        int args_length = args.Length;


        if (params_length != args_length)
            return false;

        for (int i = 0; i < parameters.Length; i++)
        {
            if (args[i] == null ? parameters[i].ParameterType.IsValueType : !parameters[i].ParameterType.Equals(args[i].GetType()))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Compares declared parameter types with the requested types by exact equality, position by
    /// position. Arrays of different lengths fail at once.
    /// </summary>
    private static bool TypesMatch(ParameterInfo[] parameters, Type[] arguments)
    {
        int params_length = parameters.Length;
        int args_length = arguments.Length;

        if (params_length != args_length)
            return false;

        for (int i = 0; i < parameters.Length; i++)
        {
            if (!parameters[i].ParameterType.Equals(arguments[i]))
                return false;
        }

        return true;
    }
}
