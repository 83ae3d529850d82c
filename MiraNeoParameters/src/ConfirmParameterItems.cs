using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MiraNeoParameters
{
  #region NUMERIC

  /// <summary>
  ///	Расширенный класс с числовым параметром с возможностью вызова окна подтверждения
  /// </summary>
  public abstract class ConfirmIntegerParameterItem : IntegerParameterItem
  {
    /// <summary>
    /// Хелпер для показа всплывающего подтверждения
    /// </summary>
    private ConfirmationHelper _confirmationHelper;

    /// <summary>
    /// Признак, показывать всплывающее подтверждение или нет
    /// </summary>
    public bool ConfirmationRequired;

    /// <summary>
    /// Метод для запроса подтверждения
    /// </summary>
    public Func<Task<bool>> ConfirmationRquest
    {
      get
      {
        return _confirmationRquest;
      }
      set
      {
        // The helper is created on the first assignment only. Until some delegate is assigned,
        // every change below is ignored apart from a trace warning.
        _confirmationRquest = value;
        if (_confirmationHelper == null)
          _confirmationHelper = new ConfirmationHelper() { ConfirmationRequest = _confirmationRquest };
      }
    }
    private Func<Task<bool>> _confirmationRquest;

    /// <summary>
    /// Метод декремента - Usage{}
    /// </summary>
    override public void TryToDecrement()
    {
      // Without a helper the decrement is skipped entirely, not applied unconfirmed.
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      // The flag is copied on every call, so changes to ConfirmationRequired take effect on the
      // next step without rebuilding the helper.
      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      // This returns before the value changes when a prompt is shown. Code that reads the value
      // right after calling it may still see the old value.
      _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToDecrement);
    }

    /// <summary>
    /// Метод инкремента - Usage{}
    /// </summary>
    override public void TryToIncrement()
    {
      // As with decrement, a missing helper means the increment is not applied at all.
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      // The base increment runs only after confirmation, or at once when none is required.
      _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToIncrement);
    }

    /// <summary>
    /// Метод установки значения - Usage{}
    /// </summary>
    /// <param name="strValue">Новое значение параметра в строковом формате</param>
    override public void TryToSetNewValue(string strValue)
    {
      // Typed-in values go through the same confirmation, so a missing helper blocks direct entry
      // too.
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      // strValue is captured by the lambda and parsed by the base method only after confirmation.
      _confirmationHelper.PerformParameterChangeWithConfirmation(() => base.TryToSetNewValue(strValue));
    }
  }

  /// <summary>
  ///	Расширенный класс с параметром-строкой с возможностью вызова окна подтверждения
  /// </summary>
  public abstract class ConfirmEnumStringParameterItem<T> : EnumStringParameterItem<T> where T : struct
  {
    /// <summary>
    /// Хелпер для показа всплывающего подтверждения
    /// </summary>
    private ConfirmationHelper _confirmationHelper;

    /// <summary>
    /// Признак, показывать всплывающее подтверждение или нет
    /// </summary>
    public bool ConfirmationRequired;

    /// <summary>
    /// Метод для запроса подтверждения
    /// </summary>
    public Func<Task<bool>> ConfirmationRquest
    {
      get
      {
        return _confirmationRquest;
      }
      set
      {
        _confirmationRquest = value;
        // Same rule as the integer item: the helper exists only after the first assignment of a
        // request delegate.
        if (_confirmationHelper == null)
          _confirmationHelper = new ConfirmationHelper() { ConfirmationRequest = _confirmationRquest };
      }
    }
    private Func<Task<bool>> _confirmationRquest;

    /// <summary>
    /// Метод декремента - Usage{}
    /// </summary>
    override public void TryToDecrement()
    {
      // Without a helper the step is skipped with only a trace warning.
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToDecrement);
    }

    /// <summary>
    /// Метод инкремента - Usage{}
    /// </summary>
    override public void TryToIncrement()
    {
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToIncrement);
    }

    /// <summary>
    /// Метод установки значения - Usage{}
    /// </summary>
    /// <param name="newValue">Новое значение параметра</param>
    override public void SetNewValue(T newValue)
    {
      // Because SetNewValue itself is overridden, assignments made from code also need a helper
      // and go through confirmation, not just operator input.
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      // newValue is captured and applied only if confirmed. Until then, the old value stays
      // current.
      _confirmationHelper.PerformParameterChangeWithConfirmation(() => base.SetNewValue(newValue));
    }
  }

  #endregion

  #region SWITCHER

  /// <summary>
  ///	Расширенный класс с переключателем с возможностью вызова окна подтверждения
  /// </summary>
  public abstract class ConfirmSwitcherItem : SwitcherItem
  {
    /// <summary>
    /// Хелпер для показа всплывающего подтверждения
    /// </summary>
    private ConfirmationHelper _confirmationHelper;

    /// <summary>
    /// Признак, показывать всплывающее подтверждение или нет
    /// </summary>
    public bool ConfirmationRequired;

    /// <summary>
    /// Метод для запроса подтверждения
    /// </summary>
    public Func<Task<bool>> ConfirmationRquest
    {
      get
      {
        return _confirmationRquest;
      }
      set
      {
        _confirmationRquest = value;
        // Switchers follow the same rule: no helper until a request delegate is assigned, and no
        // toggle without a helper.
        if (_confirmationHelper == null)
          _confirmationHelper = new ConfirmationHelper() { ConfirmationRequest = _confirmationRquest };
      }
    }
    private Func<Task<bool>> _confirmationRquest;

    /// <summary>
    /// Метод декремента - Usage{}
    /// </summary>
    override public void TryToDecrement()
    {
      // A switcher flips by decrement or increment. Both paths are gated by the helper.
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      // The toggle is applied only after confirmation when ConfirmationRequired is set.
      _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToDecrement);
    }

    /// <summary>
    /// Метод инкремента - Usage{}
    /// </summary>
    override public void TryToIncrement()
    {
      if (_confirmationHelper == null)
      {
        Trace.TraceWarning("_confirmationHelper == null");
        return;
      }

      _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
      _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToIncrement);
    }
  }
  #endregion
}
