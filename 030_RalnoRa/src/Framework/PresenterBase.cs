using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Framework;

/// <summary>
/// PresenterBase should never be use as-is: use a more specialized version (such as PresenterBase&lt;Entity&lt;TKey&gt;&gt;)
/// </summary>
public abstract class PresenterBase : ITreeView
{
    public abstract IList GetAll(bool LoadFullData = false);

    public abstract bool Save(object value, bool isNew);

    public abstract bool Delete(object value);

    public virtual Type BaseType { get; protected set; }

    public virtual bool CanDelete(object value)
    {
        return true;
    }

    /// <summary>
    /// The entity of that key, as TResult: a typed presenter answers through its GetEntity; the default when the
    /// key is not found (or this presenter cannot look entities up).
    /// </summary>
    public virtual TResult GetEntityById<TResult>(object id)
    {
        return default(TResult);
    }

    public virtual bool CanSave(object value)
    {
        return true;
    }

    public virtual bool CanCreateNew(object value)
    {
        return true;
    }

    public virtual bool CanEdit(object value)
    {
        return true;
    }

public virtual bool AllowTreeViewSearch { get { return false; } }
public virtual string KeyFieldName { get { return string.Empty; } }
public virtual string ParentFieldName { get { return string.Empty; } }
public virtual TreeDerivationMode DerivationMode { get { return TreeDerivationMode.NODE_SCHEMA; } }
}

public abstract class PresenterBase<T> : PresenterBase
{
    public PresenterBase()
    {
        BaseType = typeof(T);
    }

    public abstract List<T> GetEntityList(bool LoadFullData = false);

    public virtual T GetEntity<K>(K id)
    {
        return default(T);
    }

    public override TResult GetEntityById<TResult>(object id)
    {
        object entity = GetEntity(id);
        return entity is TResult result ? result : default(TResult);
    }

    public abstract bool Save(T value, bool isNew);

    public abstract bool Delete(T value);
}
