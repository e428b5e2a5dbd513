/*
 * Builds TEF operation results fluently on top of the general function response, grouping error
 * lines into blocks and carrying an optional success message. Errors collect in a pending block
 * that reaches the base error list only when a new block starts or Build runs, so Build must be
 * called last. The generic subclass repeats the fluent methods to keep its own type in chains and
 * adds a payload.
 */
using System;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil.Tef
{
    public class TefFunctionResponse : FunctionResponse
    {
        /// <summary>
        /// Lines of the error block still waiting to be passed to AppendError.
        /// </summary>
        private StringBuilder _errorBuilder;
        /// <summary>
        /// Set once a success message has been shown, so later calls stay silent unless forced.
        /// </summary>
        private bool _successMessageAlreadyDisplayed;
        private bool _tefServerIsDown;

        public TefFunctionResponse(bool success) : base(success)
        {
        }

        /// <summary>
        /// <para>The Transaction status could not be verified and after the timeout and after retrying,</para>
        /// <para>assume that the TEF server is unavailable</para>
        /// </summary>
        public bool TefServerIsDown
        {
            get { return _tefServerIsDown; }
            set
            {
                _tefServerIsDown = value;
                if (_tefServerIsDown)
                {
                    // Marking the server down forces failure; setting it back to false leaves
                    // Success unchanged.
                    Success = false;
                }
            }
        }

        public string SuccessMessage { get; protected set; }

        public TefFunctionResponse()
            : this(true)
        {
            // Only this constructor sets CanShowErrorMessage; the bool constructor leaves it as
            // the base sets it.
            this.CanShowErrorMessage = true;
        }

        /// <summary>
        /// Example: AppendNewError("A").AppendNewLineError("B").AppendNewError("C").Build() records
        /// two errors, "A" and "B" as one block, then "C", each line ending in a line break.
        /// </summary>
        public TefFunctionResponse AppendNewError(string newError)
        {
            if (_errorBuilder != null && _errorBuilder.Length > 0)
            {
                this.AppendError(_errorBuilder.ToString());
            }

            _errorBuilder = new StringBuilder();
            _errorBuilder.AppendLine(newError);

            return this;
        }

        /// <summary>
        /// Adds to the current block instead of starting a new one, creating the block if none
        /// exists.
        /// </summary>
        public TefFunctionResponse AppendNewLineError(string error)
        {
            _errorBuilder ??= new StringBuilder();
            _errorBuilder.AppendLine(error);
            return this;
        }

        public TefFunctionResponse Build()
        {
            if (_errorBuilder != null && _errorBuilder.Length > 0)
            {
                this.AppendError(_errorBuilder.ToString());
            }

            return this;
        }

        public TefFunctionResponse AppendSuccessMessage(string successMessage)
        {
            // Overrides any earlier failure.
            Success = true;
            SuccessMessage = successMessage;

            return this;
        }

        /// <summary>
        /// returns the message  used
        /// </summary>
        public string ShowSuccessMessage(string fallbackMessage = null, MessageImage messageImage = MessageImage.Exclamation, bool forceDisplay = false)
        {
            // forceDisplay bypasses only the already-displayed check, not the need for some
            // message.
            bool ignoreShowMessage = _successMessageAlreadyDisplayed && !forceDisplay;
            if ((String.IsNullOrEmpty(this.SuccessMessage) && String.IsNullOrEmpty(fallbackMessage)) || ignoreShowMessage)
            {
                return null;
            }

            // SuccessMessage wins whenever it is not null; the fallback applies only when it is
            // null.
            var chosenMessage = SuccessMessage ?? fallbackMessage;

            MessageDispatcher.Show(chosenMessage, Language.Translate(32275), MessageButton.OK, messageImage);

            _successMessageAlreadyDisplayed = true;
            return chosenMessage;
        }
    }

    public class TefFunctionResponse<T> : TefFunctionResponse
    {
        public T ResponseData { get; set; }

        public TefFunctionResponse()
        {
        }

        public TefFunctionResponse(bool success) : base(success)
        {
        }

        /// <summary>
        /// Hides the base method only to return the generic type, so chains keep access to
        /// ResponseData.
        /// </summary>
        public new TefFunctionResponse<T> AppendNewError(string newError)
        {
            base.AppendNewError(newError);
            return this;
        }

        public new TefFunctionResponse<T> AppendNewLineError(string error)
        {
            base.AppendNewLineError(error);
            return this;
        }

        public new TefFunctionResponse<T> Build()
        {
            base.Build();
            return this;
        }

        public TefFunctionResponse<T> Merge<T2>(TefFunctionResponse<T2> functionResponse)
        {
            // Copied first; a true value here forces Success to false before the base merge runs.
            TefServerIsDown = functionResponse.TefServerIsDown;
            SuccessMessage = functionResponse.SuccessMessage;
            return base.Merge(functionResponse) as TefFunctionResponse<T>;
        }
    }

    public class TefTransactionDetailResponse : TefFunctionResponse<TefTransactionDetail>
    {
        public TefTransactionDetailResponse Merge(FunctionResponse functionResponse)
        {
            base.Merge(functionResponse);
            return this;
        }
    }
}
