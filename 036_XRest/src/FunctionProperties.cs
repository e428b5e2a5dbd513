/*
 * Abstract base whose overridable checks allow execution and loading by default, with a translated
 * refusal message.
 */
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public abstract class FunctionProperties
	{
        public virtual bool CanExecute() => true;

        public virtual bool CanBeLoaded() => true;
        public virtual string UnableToExecuteMessage => Language.Translate(43304);
    }
}
