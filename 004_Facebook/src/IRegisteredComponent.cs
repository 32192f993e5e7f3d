/*
 * Lets a component report the base class type it is registered under.
 */
using System;

public interface IRegisteredComponent
{
	System.Type GetRegisteredComponentBaseClassType();
}
