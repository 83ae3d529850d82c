/*
 * Turns the battery state of a master device and an optional slave device into display strings and
 * a list of error entries with guidance. The constructor subscribes to the battery item's
 * UpdateEvent. Each update raises change notifications for the text properties and rebuilds the
 * error list from the current configuration. Dispose removes the subscription. The two sealed
 * subclasses add nothing to the base constructor and differ only in their type.
 */
using GuiTranslation.Languages;
using MiraNeoParameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoPopupControls
{
    // Режим пользователя
    public sealed class BatteryInfoViewModel_UserMode : BatteryInfoViewModel
    {
        /// <summary>
        /// Passes both arguments straight to the base constructor and adds no behaviour.
        /// </summary>
        public BatteryInfoViewModel_UserMode(ConnectionConfigurationItem configuration, BatteryInfoItem battery) : base(configuration, battery)
        {

        }
    }
    // Режим эксперта
    public sealed class BatteryInfoViewModel_ExpertMode : BatteryInfoViewModel
    {
        /// <summary>
        /// Same as the user-mode variant; only the type differs.
        /// </summary>
        public BatteryInfoViewModel_ExpertMode(ConnectionConfigurationItem configuration, BatteryInfoItem battery) : base(configuration, battery)
        {

        }
    }

    public abstract class BatteryInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The configuration tells which devices are present and connected. The battery item
        /// supplies levels, times, errors and the update event. Both must be non-null, because the
        /// constructor uses _battery at once and the properties use _configuration without checks.
        /// </summary>
        protected ConnectionConfigurationItem _configuration;
        protected BatteryInfoItem _battery;

        /// <summary>
        /// Toggled by DoPopup. It backs both VisibilityError and ImagePopup, so those two
        /// properties always hold the same value.
        /// </summary>
        protected bool _errorOpened;

        protected BatteryInfoViewModel(ConnectionConfigurationItem configuration, BatteryInfoItem battery)
        {
            _configuration = configuration;
            _battery = battery;

            CommandPopup = new RelayCommand(() => DoPopup());

            _battery.UpdateEvent += Battery_UpdateEvent;

            CreateErrors();
        }

        /// <summary>
        /// True when any of the four wedge errors is not None. Unlike CreateErrors, it does not
        /// check whether the master or slave is connected.
        /// </summary>
        protected bool _errorExists
        {
            get
            {
                return _battery.ErrorMasterLeft != BatteryInfoItem.BatteryCalculator.ErrorEnum.None ||
                       _battery.ErrorMasterRight != BatteryInfoItem.BatteryCalculator.ErrorEnum.None ||
                       _battery.ErrorSlaveLeft != BatteryInfoItem.BatteryCalculator.ErrorEnum.None ||
                       _battery.ErrorSlaveRight != BatteryInfoItem.BatteryCalculator.ErrorEnum.None;
            }
        }

        /// <summary>
        /// Notifies only the properties that read battery data. VisibilitySlave, VisibilityError
        /// and ImagePopup do not depend on the battery, so they are not raised here.
        /// </summary>
        private void Battery_UpdateEvent()
        {
            OnPropertyChanged("VisibilityErrorHeader");
            OnPropertyChanged("TextLevelCommon");
            OnPropertyChanged("TextTimeCommon");
            OnPropertyChanged("TextSNMaster");
            OnPropertyChanged("TextLevelMaster");
            OnPropertyChanged("TextTimeMaster");
            OnPropertyChanged("TextWearMaster");
            OnPropertyChanged("TextSNSlave");
            OnPropertyChanged("TextLevelSlave");
            OnPropertyChanged("TextTimeSlave");
            OnPropertyChanged("TextWearSlave");

            // The error list is rebuilt on every update rather than patched, so entries always
            // match the battery's current errors.
            CreateErrors();
        }

        // Видимость вторичного элемента
        public bool VisibilitySlave
        {
            get
            {
                // The slave column is hidden when the configuration reports type 8x4.
                return !_configuration.IsType8x4;
            }
        }

        // Видимость заголовка ошибок
        public bool VisibilityErrorHeader
        {
            get
            {
                return _errorExists;
            }
        }

        // Видимость распахнутых ошибок
        public bool VisibilityError
        {
            get
            {
                return _errorOpened;
            }
        }

        // Флаг открытого окна ошибок
        public bool ImagePopup
        {
            get
            {
                return _errorOpened;
            }
        }

        // Команда окна ошибок
        public ICommand CommandPopup { get; protected set; }
        protected void DoPopup()
        {
            // Both bound properties read the same flag, so both must be notified after each
            // toggle.
            _errorOpened = !_errorOpened;

            OnPropertyChanged("VisibilityError");
            OnPropertyChanged("ImagePopup");
        }

        #region Список ошибок (на основании имеющейся конфигурации)

        public ObservableCollection<ErrorItemViewModel> ItemsErrors { get; set; }

        // Получить список ошибок
        protected void CreateErrors()
        {
            // Entries are added in a fixed order: master left, master right, slave left, slave
            // right. A wedge is skipped when its device is absent or its error is None.
            List<ErrorItemViewModel> items = new List<ErrorItemViewModel>();

            // Клинья мастера
            if (_isMasterExists)
            {
                // Левый клин мастера
                if (_battery.ErrorMasterLeft != BatteryInfoItem.BatteryCalculator.ErrorEnum.None)
                {
                    // The second argument marks the wedge: true for left, false for right.
                    items.Add(CreteErrorItem(_configuration.DeviceMaster.SN, true, _battery.ErrorMasterLeft));
                }

                // Правый клин мастера
                if (_battery.ErrorMasterRight != BatteryInfoItem.BatteryCalculator.ErrorEnum.None)
                {
                    items.Add(CreteErrorItem(_configuration.DeviceMaster.SN, false, _battery.ErrorMasterRight));
                }
            }

            // Клинья слейва
            if (_isSlaveExists)
            {
                // Левый клин слейва
                if (_battery.ErrorSlaveLeft != BatteryInfoItem.BatteryCalculator.ErrorEnum.None)
                {
                    items.Add(CreteErrorItem(_configuration.DeviceSlave.SN, true, _battery.ErrorSlaveLeft));
                }

                // Правый клин слейва
                if (_battery.ErrorSlaveRight != BatteryInfoItem.BatteryCalculator.ErrorEnum.None)
                {
                    items.Add(CreteErrorItem(_configuration.DeviceSlave.SN, false, _battery.ErrorSlaveRight));
                }
            }

            // Кнформируем о изменениях
            ItemsErrors = new ObservableCollection<ErrorItemViewModel>(items);

            OnPropertyChanged("ItemsErrors");
        }

        #endregion

        #region Элемент ошибки

        // Создать элемент ошибок
        protected ErrorItemViewModel CreteErrorItem(string sn, bool left, BatteryInfoItem.BatteryCalculator.ErrorEnum error)
        {
            // An error value that no case matches, such as None, yields an empty message and an
            // empty guide list.
            string textError = "";

            var itemsGuide = new List<string>();

            switch (error)
            {
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.NotFound:
                    textError = GuiResource.ErrorAccuNotFound;
                    itemsGuide.Add(GuiResource.MessageAccuCorrect);
                    itemsGuide.Add(GuiResource.MessageNextStepContactSupport);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.CellError:
                    textError = GuiResource.ErrorAccuCellError;
                    itemsGuide.Add(GuiResource.MessagePullCharger);
                    itemsGuide.Add(GuiResource.MessageAccuCorrect);
                    itemsGuide.Add(GuiResource.MessageNextNextStepContactSupport);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.LowTemperature:
                    textError = GuiResource.ErrorAccuLowTemperature;
                    itemsGuide.Add(GuiResource.MessageChargingProhibited);
                    itemsGuide.Add(GuiResource.MessageWaitTemperature);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.HighTemperature:
                    textError = GuiResource.ErrorAccuHighTemperature;
                    itemsGuide.Add(GuiResource.MessageChargingProhibited);
                    itemsGuide.Add(GuiResource.MessageWaitTemperature);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.UnknownWarning:
                    textError = GuiResource.ErrorUnknownWarning;
                    itemsGuide.Add(GuiResource.MessageContactSupport);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.Overdischarge:
                    textError = GuiResource.ErrorAccuOverdischarge;
                    itemsGuide.Add(GuiResource.MessageWaitCharging);
                    itemsGuide.Add(GuiResource.MessageNextStepContactSupport);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.Overcharge:
                    textError = GuiResource.ErrorAccuOvercharge;
                    itemsGuide.Add(GuiResource.MessageLeaveSwitched);
                    itemsGuide.Add(GuiResource.MessageNextStepContactSupport);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.CellExchange:
                    textError = GuiResource.ErrorAccuCellExchange;
                    itemsGuide.Add(GuiResource.MessageCellExchange);
                    break;
                case BatteryInfoItem.BatteryCalculator.ErrorEnum.UknonwSafty:
                    textError = GuiResource.ErrorAccuUknonwSafty;
                    itemsGuide.Add(GuiResource.MessageContactSupport);
                    break;
            }

            return new ErrorItemViewModel()
            {
                TextSN = sn,
                IsLeft = left,
                TextError = textError,
                ItemsGuide = new ObservableCollection<string>(itemsGuide),
            };
        }

        #endregion

        #region Общее состояние батареи

        // Есть ли мастер?
        protected bool _isMasterExists
        {
            get
            {
                // A device counts as present only when it is configured and currently connected.
                // If either condition fails, its fields show "---".
                return _configuration.DeviceMaster != null && _configuration.IsConnectedMaster;
            }
        }

        // Есть ли слэйв?
        protected bool _isSlaveExists
        {
            get
            {
                return _configuration.DeviceSlave != null && _configuration.IsConnectedSlave;
            }
        }

        // Есть ли хоть один девайс в конфигурации?
        protected bool _isCommonExists
        {
            get
            {
                return _isMasterExists || _isSlaveExists;
            }
        }

        // Общий уровень заряда
        public string TextLevelCommon
        {
            get
            {
                // For example, a Level_pc of 75 gives "75 %". With no device present the result is
                // "--- %".
                return (_isCommonExists ? _battery.Level_pc.ToString() : "---") + " %";
            }
        }

        // Общее время зарядки
        public string TextTimeCommon
        {
            get
            {
                return GetCommonTime();
            }
        }

        #endregion

        #region Состояние мастер клина

        // SN мастера
        public string TextSNMaster
        {
            get
            {
                // The "SN. " prefix is kept even when the device is absent, which gives "SN. ---".
                return "SN. " + (_isMasterExists ? _configuration.DeviceMaster.SN : "---");
            }
        }

        // Уровень заряда
        public string TextLevelMaster
        {
            get
            {
                // LevelMaster_pc can be null. A null level also shows "--- %", the same as an
                // absent device.
                return (_isMasterExists ? _battery.LevelMaster_pc?.ToString() ?? "---" : "---") + " %";
            }
        }

        // Время до полного разряда/зарядки
        public string TextTimeMaster
        {
            get
            {
                // Picks the charging time while charging and the remaining time otherwise. GetTime
                // then chooses the matching text format from the same flag.
                return GetTime(_isMasterExists, _battery.IsTimeValidMaster, _battery.IsChargingMaster, _battery.IsChargingMaster ? _battery.ChargingTimeMaster_min : _battery.TimeLeftMaster_min);
            }
        }

        // Износ батареи
        public string TextWearMaster
        {
            get
            {
                return (_isMasterExists ? _battery.WearLevelMaster_pc.ToString() : "---") + " %";
            }
        }

        #endregion

        #region Состояние слэйв клина

        // SN слэйва
        public string TextSNSlave
        {
            get
            {
                return "SN. " + (_isSlaveExists ? _configuration.DeviceSlave.SN : "---");
            }
        }

        // Уровень заряда
        public string TextLevelSlave
        {
            get
            {
                return (_isSlaveExists ? _battery.LevelSlave_pc?.ToString() ?? "---" : "---") + " %";
            }
        }

        // Время до полного разряда/зарядки
        public string TextTimeSlave
        {
            get
            {
                return GetTime(_isSlaveExists, _battery.IsTimeValidSlave, _battery.IsChargingSlave, _battery.IsChargingSlave ? _battery.ChargingTimeSlave_min : _battery.TimeLeftSlave_min);
            }
        }

        // Износ батареи
        public string TextWearSlave
        {
            get
            {
                return (_isSlaveExists ? _battery.WearLevelSlave_pc.ToString() : "---") + " %";
            }
        }

        #endregion

        #region Вспомогальные методы

        // Перевести минуты в строку (разряд)
        protected string ConvertTimeLeft(int time_min)
        {
            // For example, 135 minutes gives 2 hours and 15 minutes, which formats as "2" +
            // hour_short + " 15" + min_short.
            int hour = time_min / 60;
            int minutes = time_min % 60;

            return String.Format("{0}{1} {2}{3}", hour, GuiResource.hour_short, minutes, GuiResource.min_short);
        }

        // Перевести минуты в строку (разряд)
        protected string GetTimeLeftString(int time_min)
        {
            return ConvertTimeLeft(time_min) + " " + GuiResource.remaining;
        }

        // Перевести минуты в строку (зарядка)
        protected string ConvertChargingTime(int time_min)
        {
            int hour = time_min / 60;
            int minutes = time_min % 60;

            // Under an hour the exact minutes are shown, so 45 becomes "45" + min_short.
            if (hour == 0)
            {
                // Время меньше часа
                return String.Format("{0}{1}", minutes, GuiResource.min_short);
            }
            else
            {
                // Over an hour, the time is rounded to whole hours and only minutes above 30 round
                // up. For example, 90 minutes shows 1 hour and 91 minutes shows 2 hours.
                if (minutes > 30)
                {
                    hour++;
                }

                return String.Format("{0}{1}", hour, GuiResource.hour_short);
            }
        }

        // Перевести минуты в строку (зарядка)
        protected string GetChargingTimeString(int time_min)
        {
            // ApproxUntilFullyCharged is used as a format string, and its {0} slot receives the
            // rounded time.
            return string.Format(GuiResource.ApproxUntilFullyCharged, ConvertChargingTime(time_min));
        }

        // Получить текст по времени до полного разряда/зарядки
        protected string GetTime(bool isValid, bool isTimeValid, bool bCharging, int time)
        {
            // Returns "---" with no unit when the device is absent or its time is not valid.
            // Otherwise the charging flag selects the charging or discharging wording.
            if (isValid)
            {
                if (isTimeValid)
                {
                    if (!bCharging)
                    {
                        return GetTimeLeftString(time);
                    }
                    else
                    {
                        return GetChargingTimeString(time);
                    }
                }
                else
                {
                    return "---";
                }
            }
            else
            {
                return "---";
            }
        }

        // Получить общее время зарядки
        protected string GetCommonTime()
        {
            bool bCharging = false;

            if (_isMasterExists && _isSlaveExists)
            {
                // With both devices present, the combined state counts as charging only when both
                // are charging. If only one is charging, the remaining time is shown. With no
                // device present the flag stays false, and GetTime returns "---".
                bCharging = _battery.IsChargingMaster && _battery.IsChargingSlave;
            }
            else if (_isMasterExists)
            {
                bCharging = _battery.IsChargingMaster;
            }
            else if (_isSlaveExists)
            {
                bCharging = _battery.IsChargingSlave;
            }

            // The common time counts as valid only when the master and slave times are both valid.
            // This holds even when just one device is connected.
            return GetTime(_isMasterExists || _isSlaveExists, _battery.IsTimeValidMaster && _battery.IsTimeValidSlave, bCharging, bCharging ? _battery.ChargingTime_min : _battery.TimeLeft_min);
        }

        #endregion

        public override void Dispose()
        {
            // Removing the handler stops the battery item from calling into this view model after
            // disposal and from keeping it reachable through the event.
            if (_battery != null)
            {
                _battery.UpdateEvent -= Battery_UpdateEvent;
            }

            base.Dispose();
        }
    }

    /// <summary>
    /// Holds one error entry. Its plain auto-properties raise no change notifications, so values
    /// are meant to be set once when the entry is created.
    /// </summary>
    public class ErrorItemViewModel : ViewModelBase
    {
        public string TextSN { get; set; }
        public bool IsLeft { get; set; }

        public string TextError { get; set; }
        public ObservableCollection<string> ItemsGuide { get; set; }

        public ErrorItemViewModel()
        {

        }
    }
}
