using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using log4net;
using UI.Core.Config;

namespace UI.Core.Interfaces
{
    /// <summary>
    /// A page configured by one kind of section of the configuration spec.
    /// </summary>
    public interface IConfigurableViewModel
    {
        /// <summary>
        /// Builds the page's controls (and so the parameters' properties) from the spec's sections of its kind.
        /// </summary>
        Result Configure(Configuration configuration);
    }

    /// <summary>
    /// A page built from the spec's <typeparamref name="TConfig"/> sections: each subclass has a public
    /// <c>Result CreateControls(TConfig)</c>, which <see cref="Configure"/> runs on every such section. A page whose
    /// <see cref="HaveInfiniteTask"/> is true runs <see cref="InfiniteScan"/> while it is shown (from OnChangedInit
    /// until OnChangeCleanup).
    /// </summary>
    public abstract class ConfigurableViewModelAbstract<TConfig, TModel> : ViewModel, IConfigurableViewModel
        where TConfig : ViewConfigurationBase
        where TModel : ConfigurableModelAbstract
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource _infiniteScan;

        public abstract TModel Model { get; set; }

        public virtual bool HaveInfiniteTask
        {
            get { return false; }
        }

        /// <summary>
        /// Lets a caller skip a page before building it when the spec has no section of its kind.
        /// </summary>
        public static Result IsAvailableIn(Configuration configuration)
        {
            return configuration.GeneratedViewsList.OfType<TConfig>().Any()
                ? Result.Ok()
                : Result.Fail(string.Format("The configuration has no {0}", typeof(TConfig).Name));
        }

        public Result Configure(Configuration configuration)
        {
            // Found by reflection and public members only. A renamed or non-public CreateControls
            // fails at run time, not at compile time.
            MethodInfo createControls = GetType().GetMethod("CreateControls", new[] { typeof(TConfig) });
            if (createControls == null)
            {
                return Result.Fail(string.Format("{0} has no CreateControls({1})", GetType().Name, typeof(TConfig).Name));
            }

            Result result = Result.Ok();
            // Every section is tried even after a failure. The last failure is returned, and
            // earlier ones are only logged. No sections gives Ok.
            foreach (TConfig section in configuration.GeneratedViewsList.OfType<TConfig>())
            {
                // A CreateControls returning anything but Result throws InvalidCastException. An
                // exception inside it arrives wrapped in TargetInvocationException.
                var created = (Result)createControls.Invoke(this, new object[] { section });
                if (created.IsFailure)
                {
                    Log.WarnFormat("{0} '{1}': {2}", GetType().Name, section.Name, created.Error);
                    result = created;
                }
            }
            return result;
        }

        public virtual Task InfiniteScan(CancellationToken cancellationToken)
        {
            // The default completes at once and scans nothing.
            return TaskEx.FromResult(0);
        }

        public override void OnChangedInit()
        {
            // A second OnChangedInit while a scan runs starts no second scan.
            if (!HaveInfiniteTask || _infiniteScan != null)
            {
                return;
            }

            _infiniteScan = new CancellationTokenSource();
            // Not awaited. RunInfiniteScan returns at its first await.
            RunInfiniteScan(_infiniteScan.Token);
        }

        public override void OnChangeCleanup()
        {
            if (_infiniteScan == null)
            {
                return;
            }

            // Cancel only asks. The old scan may still be finishing when a new OnChangedInit
            // starts another.
            _infiniteScan.Cancel();
            _infiniteScan = null;
        }

        /// <summary>
        /// async void: an exception escaping here could not be observed by any caller, so all are
        /// caught below.
        /// </summary>
        private async void RunInfiniteScan(CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation is the normal end and is not logged. After any other failure
                // _infiniteScan stays set, so no new scan starts until OnChangeCleanup runs.
                await InfiniteScan(cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Log.Error(GetType().Name + " scan failed", exception);
            }
        }
    }
}
