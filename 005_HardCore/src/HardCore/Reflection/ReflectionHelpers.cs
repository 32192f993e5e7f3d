 /*
  * Lets code call a non-public instance method of the direct base class of an object's runtime
  * type, with zero, one or two parameters, and look up fields across a class hierarchy. Each
  * BasePrivateMethod variant resolves the MethodInfo once in its constructor. It fails early on a
  * null object, a missing base class, an empty name or no matching method, and Invoke then calls
  * the method on the stored object. The extension methods walk BaseType links upward, stopping
  * before System.Object.
  */
 using System;
 using System.Reflection;

 namespace HardCore.Reflection
 {
     /// <summary>
     /// Wraps a parameterless non-public method of the base class.
     /// </summary>
     public class BasePrivateMethod
     {
         private readonly object obj;
         private readonly MethodInfo baseMethod;

         public BasePrivateMethod(object obj, string methodName)
         {
             if (obj == null)
             {
                 throw new ArgumentNullException("obj");
             }

             this.obj = obj;            

             Type objType = obj.GetType();
             // Only the immediate base type is searched, so private methods of classes further up
             // are not found.
             if (objType.BaseType == null)
             {
                 throw new ArgumentException(string.Format("Type '{0}' does not have a base class!", objType.FullName));
             }

             if (string.IsNullOrEmpty(methodName))
             {
                 throw new ArgumentException("Method name is null or empty!");
             }

             BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
             Type[] paramsTypes = new Type[] { };
             // The empty type array asks for a method that takes no parameters, so overloads that
             // take arguments are ignored.
             this.baseMethod = objType.BaseType.GetMethod(methodName, flags, null, paramsTypes, null);
             if (this.baseMethod == null)
             {
                 throw new InvalidOperationException(string.Format("Unable to find method '{0}' in base class {1}!", methodName,
                     objType.BaseType.FullName));
             }
         }

         public void Invoke()
         {
             if (baseMethod != null)
             {
                 // Exceptions thrown by the target method arrive wrapped in
                 // TargetInvocationException.
                 baseMethod.Invoke(obj, null);
             }
         }
     }

     /// <summary>
     /// Same as the parameterless form, for a method with one parameter of type T.
     /// </summary>
     public class BasePrivateMethod<T>
     {
         private readonly object obj;
         private readonly MethodInfo baseMethod;

         public BasePrivateMethod(object obj, string methodName)
         {
             if (obj == null)
             {
                 throw new ArgumentNullException("obj");
             }

             this.obj = obj;

             Type objType = obj.GetType();
             if (objType.BaseType == null)
             {
                 throw new ArgumentException(string.Format("Type '{0}' does not have a base class!", objType.FullName));
             }

             if (string.IsNullOrEmpty(methodName))
             {
                 throw new ArgumentException("Method name is null or empty!");
             }

             BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
             Type[] paramsTypes = new Type[] { typeof(T) };
             this.baseMethod = objType.BaseType.GetMethod(methodName, flags, null, paramsTypes, null);
             if (this.baseMethod == null)
             {
                 throw new InvalidOperationException(string.Format("Unable to find method '{0}' in base class {1}!", methodName,
                     objType.BaseType.FullName));
             }
         }

         public void Invoke(T param)
         {
             if (baseMethod != null)
             {
                 baseMethod.Invoke(obj, new object[] { param });
             }
         }
     }

     /// <summary>
     /// Two-parameter form; T1 and T2 give the parameter types in declaration order.
     /// </summary>
     public class BasePrivateMethod<T1, T2>
     {
         private readonly object obj;
         private readonly MethodInfo baseMethod;

         public BasePrivateMethod(object obj, string methodName)
         {
             if (obj == null)
             {
                 throw new ArgumentNullException("obj");
             }

             this.obj = obj;

             Type objType = obj.GetType();
             if (objType.BaseType == null)
             {
                 throw new ArgumentException(string.Format("Type '{0}' does not have a base class!", objType.FullName));
             }

             if (string.IsNullOrEmpty(methodName))
             {
                 throw new ArgumentException("Method name is null or empty!");
             }

             BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
             Type[] paramsTypes = new Type[] { typeof(T1), typeof(T2) };
             this.baseMethod = objType.BaseType.GetMethod(methodName, flags, null, paramsTypes, null);
             if (this.baseMethod == null)
             {
                 throw new InvalidOperationException(string.Format("Unable to find method '{0}' in base class {1}!", methodName,
                     objType.BaseType.FullName));
             }
         }

         public void Invoke(T1 param1, T2 param2)
         {
             if (baseMethod != null)
             {
                 baseMethod.Invoke(obj, new object[] { param1, param2 });
             }
         }
     }

     public static class ReflectionExtensions
     {
         /// <summary>
         /// Looks up fieldName on type and then on each base class in turn, returning the first
         /// match or null. The walk is needed because GetField does not return private fields
         /// declared on base classes.
         /// </summary>
         public static FieldInfo GetFieldInHierarchy(this Type type, string fieldName, BindingFlags bindingAttr)
         {
             var fieldInfo = type.GetField(fieldName, bindingAttr);
             // Recursion stops at System.Object or at a type without a base, such as an interface.
             if (fieldInfo == null && type.BaseType != null && type.BaseType != typeof(Object))
             {
                 fieldInfo = GetFieldInHierarchy(type.BaseType, fieldName, bindingAttr);
             }
             return fieldInfo;
         }

         /// <summary>
         /// Collects fields from type and from every base class below System.Object, with
         /// base-class fields first. Unless bindingAttr includes DeclaredOnly, inherited
         /// non-private fields are returned at more than one level and so appear more than once.
         /// </summary>
         public static FieldInfo[] GetAllFieldsInHierarchy(this Type type, BindingFlags bindingAttr)
         {
             FieldInfo[] localFields = type.GetFields(bindingAttr);

             if (type.BaseType != null && type.BaseType != typeof(Object))
             {
                 FieldInfo[] parentFields = GetAllFieldsInHierarchy(type.BaseType, bindingAttr);
                 FieldInfo[] allFields = new FieldInfo[localFields.Length + parentFields.Length];
                 // E.g. 2 parent fields and 3 local ones give a 5-slot array, with parents in
                 // slots 0-1 and locals in 2-4.
                 Array.Copy(parentFields, allFields, parentFields.Length);
                 Array.Copy(localFields, 0, allFields, parentFields.Length, localFields.Length);
                 localFields = allFields;
             }

             return localFields;
         }
     }
 }
