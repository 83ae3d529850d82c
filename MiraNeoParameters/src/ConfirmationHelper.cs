using System;
using System.Threading.Tasks;

namespace MiraNeoParameters
{
  /// <summary>
  /// Хелпер всплывающего сообщения с подтверждением
  /// </summary>
  class ConfirmationHelper
  {
    /// <summary>
    /// Признак, показывать всплывающее подтверждение или нет
    /// </summary>
    public bool ConfirmationRequired;

    /// <summary>
    /// Метод для запроса подтверждения
    /// </summary>
    public Func<Task<bool>> ConfirmationRequest;

    /// <summary>
    /// This flag is true only from the end of a prompt until the change method returns. A change
    /// started in the meantime through the same helper skips the prompt.
    /// </summary>
    private bool _confirmationRequested = false;

    /// <summary>
    /// Метод для выполнения потенциального изменения параметров приборов.
    /// В случае если параметры меняются с помощью метода выполняющего всплывающее подтверждение,
    /// то меняет параметры в случае положительного ответа.
    /// В противном случае параметры меняются непосредственно.
    /// </summary>
    /// <param name="ParameterChangeMethod">Метод с изменением параметров</param>
    public async void PerformParameterChangeWithConfirmation(Action ParameterChangeMethod)
    {
      // If no request delegate is set, the change is dropped completely, not applied. It is not
      // applied even when ConfirmationRequired is false.
      if (ConfirmationRequest == null) return;

      try
      {
        // Thanks to short-circuit evaluation, the prompt is awaited only when confirmation is
        // required and no request is already in progress. With both false, confirmed is true
        // without any prompt.
        var confirmed = !ConfirmationRequired || _confirmationRequested || await ConfirmationRequest.Invoke();

        // This is set after the await, so the flag does not guard the period while the prompt is
        // open; two changes made then can each show their own prompt.
        _confirmationRequested = true;

        // A declined prompt leaves the parameter unchanged and reports nothing. Since the method
        // is async void, the caller gets no result and cannot observe exceptions thrown here.
        if (confirmed)
          ParameterChangeMethod();
      }
      finally
      {
        // The flag is reset even when the prompt or the change throws, so the next change prompts
        // again.
        _confirmationRequested = false;
      }
    }
  }
}
