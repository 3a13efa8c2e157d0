/*
 * Builds per-IO editing rows from an IoConfiguration, then keeps polling the device for live IO
 * values to show beside those rows. CreateControls must run first: it stores the name and external
 * flag that InfiniteScan reads to pick a status source, and it fills the row list that scan
 * results are matched against. The model's Show* flags are only ever switched from false to true,
 * so a column appears once any row needs it.
 */
namespace FMB.Configurator.IO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;

    using SerialPortWrapper.Response;

    using Jalterex.Functional;
    using Jalterex.WPF.Base.Utils;

    using UI.Core;
    using UI.Core.Config;
    using UI.Core.Factory;
    using UI.Core.Factory.Controls;
    using UI.Core.Interfaces;

    [DynamicContent(typeof(IoView))]
    public class IoViewModel : ConfigurableViewModelAbstract<IoConfiguration, IoModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _name;

        private bool _external;

        private readonly UI.Core.IInternalStatus _commandExecutor;

        public IoViewModel()
        {
            this._commandExecutor = ResourceLocator.Find<UI.Core.CommandExecutor>("CommandExecutor", false);
            this.Model = new IoModel();
        }

        /// <summary>
        /// The name, the external flag and the generic controls are set before the empty-list
        /// check. A failed result therefore still leaves them set, while the model's Name stays
        /// unassigned.
        /// </summary>
        public Result CreateControls(IoConfiguration configuration)
        {
            this._name = configuration.Name;
            this._external = configuration.ExternalData;
            this.Model.Controls = Generators.GenerateControls(configuration.UiControls);
            if (configuration.IoItems.Count == 0)
            {
                return Result.Fail("Empty io configuration");
            }
            this.Model.Name = configuration.Name;
            foreach (var ioItem in configuration.IoItems)
            {
                // The row label is keyed by the IO id, and the level and averaging controls below
                // take ids offset from it. For example, IO 200 gives high level 202, low level 203
                // and averaging constant 205.
                var ioModel = new IoTrackItem { Name = LabelControl.Create(ioItem.IoId, ioItem.Name) };
                if (!string.IsNullOrEmpty(ioItem.Units))
                {
                    ioModel.Units = LabelControl.Create(ioItem.Units, ioItem.Units);
                    if (!this.Model.ShowUnits)
                    {
                        this.Model.ShowUnits = true;
                    }
                }

                if (ioItem.PriorityUiControl != null)
                {
                    // The property id of this control is what InfiniteScan compares incoming
                    // status keys with. A row without a priority control never receives a live
                    // value.
                    ioModel.Priority = StateSwitchControl.Create(ioItem.PriorityUiControl, 4);
                }

                if (ioItem.OperandUiControl != null)
                {
                    ioModel.Operand = ComboBoxControl.Create(ioItem.OperandUiControl);
                }

                if (ioItem.EventOnlyUiControl != null)
                {
                    ioModel.EventOnly = StateSwitchControl.Create(ioItem.EventOnlyUiControl);
                }

                // The phone selector's id is the SMS event id minus 1000, so 1250 gives 250, while
                // the text box below uses the SMS event id unchanged. The text box is created only
                // when an SMS event id is present.
                if (ioItem.SmsEventId > 0)
                {
                    ioModel.Phone = ComboBoxControl.Create(ioItem.SmsEventId - 1000, ioItem.PhoneUiControl, 0);
                    if (!this.Model.ShowPhone)
                    {
                        this.Model.ShowPhone = true;
                    }
                }

                if (ioItem.TextUiControl != null && ioItem.SmsEventId > 0)
                {
                    ioModel.Text = TextBoxControl.Create(ioItem.SmsEventId, ioItem.TextUiControl, string.Empty);
                    if (!this.Model.ShowSmsText)
                    {
                        this.Model.ShowSmsText = true;
                    }
                }

                if (ioItem.LowLevelUiControl != null)
                {
                    ioModel.LowLevel = DoubleUpDownControl.Create(ioItem.IoId + 3, ioItem.LowLevelUiControl, 0);
                }

                if (ioItem.HighLevelUiControl != null)
                {
                    ioModel.HighLevel = DoubleUpDownControl.Create(ioItem.IoId + 2, ioItem.HighLevelUiControl, 0);
                }

                if (ioItem.AveragingConstantUiControl != null)
                {
                    ioModel.AveragingConstant = DoubleUpDownControl.Create(ioItem.IoId + 5, ioItem.AveragingConstantUiControl, 0);
                    if (!this.Model.ShowAvaragingConstant)
                    {
                        this.Model.ShowAvaragingConstant = true;
                    }
                }

                this.Model.IoTrackItems.Add(ioModel);
            }
            return Result.Ok();
        }

        public sealed override IoModel Model { set; get; }

        public override bool HaveInfiniteTask => true;

        private async Task<Result<List<ResponseValue>>> InternalStatuses(CancellationToken cancellationToken)
        {
            return await this._commandExecutor.OnGetIoStatus(cancellationToken);
        }
        private async Task<Result<List<ResponseValue>>> ObdStatuses(CancellationToken cancellationToken)
        {
            return await this._commandExecutor.OnGetObdStatus(cancellationToken);
        }
        private async Task<Result<List<ResponseValue>>> LvcanStatuses(CancellationToken cancellationToken)
        {
            return await this._commandExecutor.OnGetLvcanStatus(cancellationToken);
        }

        /// <summary>
        /// Loops until cancellation is requested, choosing the source on each pass. Non-external
        /// sections use the internal IO query. External sections use OBD when the lower-cased name
        /// contains "obd", otherwise LVCAN when it contains "can", so a name containing both goes
        /// to OBD. Any other external name ends the loop at once, with no request made.
        /// </summary>
        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {

                Result<List<ResponseValue>> result;
                if (!_external)
                {
                    result = await this.InternalStatuses(cancellationToken);
                }
                else
                {
                    if (this._name.ToLowerInvariant().Contains("obd"))
                    {
                        result = await this.ObdStatuses(cancellationToken);
                    }
                    else
                    {
                        if (this._name.ToLowerInvariant().Contains("can"))
                        {
                            result = await this.LvcanStatuses(cancellationToken);
                        }else
                        {
                            break;
                        }
                    }
                }

                // A failed query waits 30 seconds before retrying, and a successful pass waits 5
                // seconds. The ContinueWith runs whether the delay finishes or is cancelled, so
                // the log line is written in both cases and cancellation does not surface as an
                // exception. The while condition then ends the loop.
                if (result.IsFailure)
                {
                    await TaskEx.Delay(30000, cancellationToken).ContinueWith(task => Log.Info("Canceled during execution")).ConfigureAwait(false);
                }
                else
                {
                    foreach (var responseValue in result.Value)
                    {
                        // Each response key, cast to ushort, is matched to the first row whose
                        // Priority control has that property id. Keys with no matching row are
                        // ignored.
                        var ioTrackItem = this.Model.IoTrackItems.FirstOrDefault(x => x.Priority != null && x.Priority.Property.Id == (ushort)responseValue.Key);
                        if (ioTrackItem != null)
                        {
                            ioTrackItem.StatusValue = responseValue.Value;
                            // Only external sections mark the value as available. Internal rows
                            // receive the value without this flag changing.
                            if (_external)
                            {
                                ioTrackItem.StatusAvaliable = true;
                            }
                            // Value display is turned on when the first matched value arrives and
                            // is never turned off in this loop.
                            if (!this.Model.ShowValues)
                            {
                                this.Model.ShowValues = true;
                            }
                        }
                    }

                    await TaskEx.Delay(5000, cancellationToken).ContinueWith(task => Log.Info("Canceled during delay")).ConfigureAwait(false);
                }
            }
        }
    }
}
