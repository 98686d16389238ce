/*
 * Stand-in for the maker's Zalsabex.Stasy entity-context library, which is not available: only
 * what src/Data and MainViewModel call. An EntityContext keeps the entities of each registered
 * type, loads and writes their [IncludeInSerialization] fields through an ISyncProvider, and joins
 * an entity with a [ForeignKey(typeof(Master))] property to its master: into the master's
 * CompositeCollection of that entity type, and into the entity's MasterRef. Members are picked by
 * attribute or by relation before their types are read, so the types of other members (such as
 * Link.ImageSource) are never loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.Stasy
{
	/// <summary>
	/// Marks a field whose value is stored
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class IncludeInSerializationAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks the property that gets the entity's context
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class BusinessContextAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks the property that holds the primary key of the entity's master
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ForeignKeyAttribute : Attribute
	{
		public ForeignKeyAttribute(Type masterType)
		{
			MasterType = masterType;
		}

		public Type MasterType { get; private set; }
	}

	internal interface IMasterRef
	{
		void Set(object master);
	}

	public class MasterRef<T> : IMasterRef where T : class
	{
		public T Value { get; private set; }

		void IMasterRef.Set(object master)
		{
			Value = (T)master;
		}
	}

	public class EntityChangingEventArgs<T> : EventArgs
	{
		public EntityChangingEventArgs(T entity)
		{
			Entity = entity;
		}

		public T Entity { get; private set; }
	}

	internal interface IEntityCollection
	{
		void Join(EntityContext context, object owner);

		void Attach(object entity);
	}

	/// <summary>
	/// Entities of one type, owned by a master entity or by the context itself. Add and Remove raise
	/// BeforeAdd and BeforeRemove before the change, then add the entity to the context or delete it.
	/// </summary>
	public class CompositeCollection<T> : IEnumerable<T>, IEntityCollection where T : class
	{
		private readonly List<T> _items = new List<T>();
		private EntityContext _context;
		private object _owner;

		public event EventHandler<EntityChangingEventArgs<T>> BeforeAdd;

		public event EventHandler<EntityChangingEventArgs<T>> BeforeRemove;

		public void Add(T entity)
		{
			if (BeforeAdd != null)
				BeforeAdd(this, new EntityChangingEventArgs<T>(entity));
			_items.Add(entity);
			if (_context != null)
				_context.Add(entity, _owner);
		}

		public void Remove(T entity)
		{
			if (BeforeRemove != null)
				BeforeRemove(this, new EntityChangingEventArgs<T>(entity));
			_items.Remove(entity);
			if (_context != null)
				_context.Delete(entity);
		}

		void IEntityCollection.Join(EntityContext context, object owner)
		{
			_context = context;
			_owner = owner;
		}

		/// <summary>
		/// Takes in an entity that is already in the context, without raising BeforeAdd
		/// </summary>
		void IEntityCollection.Attach(object entity)
		{
			_items.Add((T)entity);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class EntityContext
	{
		private const BindingFlags AnyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		private readonly ISyncProvider _syncProvider;
		private readonly Dictionary<Type, List<object>> _entities = new Dictionary<Type, List<object>>();

		public EntityContext(ISyncProvider syncProvider)
		{
			_syncProvider = syncProvider;
		}

		/// <summary>
		/// Loads the stored entities of T, each a new instance with its stored fields set
		/// </summary>
		public void RegisterType<T>() where T : class, new()
		{
			var entities = new List<object>();
			_entities[typeof(T)] = entities;
			foreach (var record in _syncProvider.Read(typeof(T).Name))
			{
				var entity = new T();
				foreach (var field in StoredFields(typeof(T)).Where(it => record.ContainsKey(it.Name)))
					field.SetValue(entity, TypeDescriptor.GetConverter(field.FieldType).ConvertFromInvariantString(record[field.Name]));
				entities.Add(Join(entity));
			}
		}

		/// <summary>
		/// All entities of T; adding to it or removing from it adds or deletes one in the context
		/// </summary>
		public CompositeCollection<T> GetWriteableCollection<T>() where T : class
		{
			IEntityCollection collection = new CompositeCollection<T>();
			collection.Join(this, null);
			foreach (var entity in _entities[typeof(T)])
				collection.Attach(entity);
			return (CompositeCollection<T>)collection;
		}

		public IEnumerable<T> GetReadableCollection<T>()
		{
			return _entities[typeof(T)].Cast<T>();
		}

		/// <summary>
		/// Joins each loaded entity to the master its foreign key names, keeping its stored values
		/// </summary>
		public void LinkObjects()
		{
			foreach (var relation in Relations())
				foreach (var entity in _entities[relation.Detail])
				{
					var master = _entities[relation.Master].FirstOrDefault(it => Equals(PrimaryKey(it), relation.Key.GetValue(entity)));
					if (master != null)
					{
						Collection(master, relation.Detail).Attach(entity);
						MasterRef(entity, relation.Master).Set(master);
					}
				}
		}

		public T CreateInstance<T>(Func<T> factory) where T : class
		{
			return Join(factory());
		}

		/// <summary>
		/// Writes the stored fields of every entity of each registered type
		/// </summary>
		public void Commit()
		{
			foreach (var entities in _entities)
			{
				var fields = StoredFields(entities.Key).ToList();
				_syncProvider.Write(entities.Key.Name, entities.Value.Select(entity => (IDictionary<string, string>)fields.ToDictionary(
					it => it.Name, it => TypeDescriptor.GetConverter(it.FieldType).ConvertToInvariantString(it.GetValue(entity)))));
			}
		}

		internal void Add(object entity, object master)
		{
			if (master != null)
			{
				var relation = Relations().Single(it => it.Detail == entity.GetType() && it.Master == master.GetType());
				relation.Key.SetValue(entity, PrimaryKey(master));
				MasterRef(entity, relation.Master).Set(master);
			}
			_entities[entity.GetType()].Add(entity);
		}

		/// <summary>
		/// Deletes the entity and, with it, every entity whose foreign key names it
		/// </summary>
		internal void Delete(object entity)
		{
			_entities[entity.GetType()].Remove(entity);
			foreach (var relation in Relations().Where(it => it.Master == entity.GetType()).ToList())
				foreach (var detail in _entities[relation.Detail].Where(it => Equals(relation.Key.GetValue(it), PrimaryKey(entity))).ToList())
					Delete(detail);
		}

		private T Join<T>(T entity)
		{
			foreach (var property in entity.GetType().GetProperties(AnyInstance).Where(it => it.IsDefined(typeof(BusinessContextAttribute), false)))
				property.SetValue(entity, this);
			foreach (var relation in Relations().Where(it => it.Master == entity.GetType()))
				Collection(entity, relation.Detail).Join(this, entity);
			return entity;
		}

		private IEnumerable<(PropertyInfo Key, Type Detail, Type Master)> Relations()
		{
			return from detail in _entities.Keys
				   from key in detail.GetProperties(AnyInstance)
				   let foreignKey = key.GetCustomAttribute<ForeignKeyAttribute>(false)
				   where foreignKey != null
				   select (key, detail, foreignKey.MasterType);
		}

		private static IEnumerable<FieldInfo> StoredFields(Type type)
		{
			return type.GetFields(AnyInstance).Where(it => it.IsDefined(typeof(IncludeInSerializationAttribute), false));
		}

		private static object PrimaryKey(object entity)
		{
			return entity.GetType().GetProperties(AnyInstance).Single(it => it.IsDefined(typeof(PrimaryKeyAttribute), false)).GetValue(entity);
		}

		/// <summary>
		/// The master's collection of the detail type: LinkContainer.Links for Link
		/// </summary>
		private static IEntityCollection Collection(object master, Type detail)
		{
			var type = typeof(CompositeCollection<>).MakeGenericType(detail);
			return (IEntityCollection)master.GetType().GetProperties(AnyInstance).Single(it => it.PropertyType == type).GetValue(master);
		}

		/// <summary>
		/// The detail keeps its master in a MasterRef field named after the master type, as Link keeps
		/// its LinkContainer in _linkContainerRef
		/// </summary>
		private static IMasterRef MasterRef(object detail, Type master)
		{
			var name = "_" + char.ToLowerInvariant(master.Name[0]) + master.Name.Substring(1) + "Ref";
			return (IMasterRef)detail.GetType().GetField(name, AnyInstance).GetValue(detail);
		}
	}
}
