// Stand-in for the maker's engine library (APTAT.Common.CompositionHelper): a small reflection-based service locator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace APTAT.Common.CompositionHelper
{
	public enum CreationPolicy { Any, Shared, NonShared, NonGlobal }

	[AttributeUsage(AttributeTargets.Class)]
	public class CreationPolicyAttribute : Attribute
	{
		public CreationPolicyAttribute(CreationPolicy policy)
		{
			Policy = policy;
		}

		public CreationPolicy Policy { get; }
	}

	/// <summary>
	/// Registered instances are shared; mapped types and unregistered concrete classes are built per
	/// Resolve (greediest public constructor, arguments resolved recursively) unless the class is
	/// marked [CreationPolicy(Shared)].
	/// </summary>
	public class CompositionHelper
	{
		private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();
		private readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();

		public static CompositionHelper Instance { get; } = new CompositionHelper();

		public void RegisterInstance<T>(T instance)
		{
			lock (_registrations)
				_registrations[typeof(T)] = () => instance;
		}

		public void RegisterType<TService, TImplementation>() where TImplementation : TService
		{
			lock (_registrations)
				_registrations[typeof(TService)] = () => Create(typeof(TImplementation));
		}

		public void Reset()
		{
			lock (_registrations)
			{
				_registrations.Clear();
				_shared.Clear();
			}
		}

		public T Resolve<T>()
		{
			return (T)Resolve(typeof(T));
		}

		private object Resolve(Type type)
		{
			Func<object> factory;
			lock (_registrations)
				_registrations.TryGetValue(type, out factory);
			if (factory != null)
				return factory();
			if (type.IsAbstract || type.IsInterface)
				throw new InvalidOperationException($"No registration for {type.FullName}.");
			return Create(type);
		}

		private object Create(Type type)
		{
			if (type.GetCustomAttribute<CreationPolicyAttribute>()?.Policy != CreationPolicy.Shared)
				return Construct(type);
			lock (_shared)
			{
				if (!_shared.TryGetValue(type, out var instance))
					_shared[type] = instance = Construct(type);
				return instance;
			}
		}

		private object Construct(Type type)
		{
			var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
				?? throw new InvalidOperationException($"{type.FullName} has no public constructor.");
			return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray(), null);
		}
	}
}
