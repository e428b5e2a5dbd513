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

    public abstract bool Save(T value, bool isNew);

    public abstract bool Delete(T value);
}
