// Stand-in for the card-reader SDK (namespace CWSWrapper) that ZALNOZA.ElavonConverge's Interop calls.
// No reader or payment gateway is here: this plain stand-in keeps its gateways and transactions in
// memory, acts like a reader on a background thread (status events, a short wait for the card that
// a cancel interrupts, then the completion) and computes each result from the arguments it gets.
// It holds only the members that Interop calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace CWSWrapper
{
    public enum CurrencyCode { USD }

    public enum TenderType { CARD }

    public enum TransactionType { SALE, STANDALONE_REFUND, LINKED_REFUND, VOID }

    public static class CardEntryType
    {
        public const string MANUALLY_ENTERED = "MANUALLY_ENTERED";
    }

    public class Money
    {
        public Money(CurrencyCode currencyCode, long amount)
        {
            this.currencyCode = currencyCode;
            this.amount = amount;
        }

        public CurrencyCode currencyCode { get; }
        /// <summary>In cents.</summary>
        public long amount { get; }

        public override string ToString() => $"{amount / 100m:0.00} {currencyCode}";
    }

    public class OpenPaymentArgs
    {
        public string app { get; set; }
        public string merchantId { get; set; }
        public string userId { get; set; }
        public string pin { get; set; }
        public string paymentGatewayEnvironment { get; set; }
        public bool handleDigitalSignature { get; set; }
    }

    public class ClosePaymentArgs
    {
        public string paymentGatewayId { get; set; }
    }

    public class PaymentArgs
    {
        public string paymentGatewayId { get; set; }
        public bool partialApprovalAllowed { get; set; }
        public Money baseTransactionAmount { get; set; }
        public TenderType tenderType { get; set; }
        public TransactionType transactionType { get; set; }
        public string cardType { get; set; }
        public string[] cardEntryTypes { get; set; }
        public string originalTransId { get; set; }
    }

    public class CWSEvent
    {
        public string statusDetails { get; set; }
    }

    public class OpenPaymentData
    {
        public string paymentGatewayId { get; set; }
        public string result { get; set; }
    }

    public class OpenPaymentResults
    {
        public OpenPaymentData OpenPaymentData { get; set; }
        public List<CWSEvent> CWSEvents { get; } = new List<CWSEvent>();
    }

    public class PaymentTransactionData
    {
        public string id { get; set; }
        public TransactionType transactionType { get; set; }
        public Money amount { get; set; }
        public string resultMessage { get; set; }
        public string[] errors { get; set; }
    }

    public class PaymentTransactionResults
    {
        private readonly string _chanId;
        private readonly string[] _requiredInformation;

        public PaymentTransactionResults(PaymentTransactionData data, string chanId = null, string[] requiredInformation = null)
        {
            PaymentTransactionData = data;
            _chanId = chanId;
            _requiredInformation = requiredInformation;
        }

        public PaymentTransactionData PaymentTransactionData { get; }

        public string RawJSON => PaymentTransactionData == null
            ? $"{{\"chanId\":\"{_chanId}\",\"requiredInformation\":[\"{string.Join("\",\"", _requiredInformation ?? new string[0])}\"]}}"
            : $"{{\"id\":\"{PaymentTransactionData.id}\",\"transactionType\":\"{PaymentTransactionData.transactionType}\",\"amount\":{PaymentTransactionData.amount?.amount ?? 0},\"resultMessage\":\"{PaymentTransactionData.resultMessage}\",\"errors\":[\"{string.Join("\",\"", PaymentTransactionData.errors ?? new string[0])}\"]}}";

        public string getChanId() => _chanId;

        public string[] getRequiredInformation() => _requiredInformation;
    }

    public class CWS
    {
        /// <summary>How long the stand-in's cardholder takes to present a card.</summary>
        public const int CardDelayMillis = 400;

        private class Transaction
        {
            public PaymentTransactionData Data;
            public long Refunded;
            public bool Voided;
        }

        // The gateway side: shared by every CWS in the process, as one server would be.
        private static readonly HashSet<string> _gateways = new HashSet<string>();
        private static readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private static readonly Dictionary<string, PaymentArgs> _waitingForCardPresent = new Dictionary<string, PaymentArgs>();
        private static readonly object _lock = new object();

        private readonly Dictionary<string, ManualResetEvent> _cancels = new Dictionary<string, ManualResetEvent>();
        private string _logFile;

        public int MaxWaitMillis { get; set; } = 30000;

        public void Start(string logFile, int logLevel)
        {
            _logFile = logLevel > 0 ? logFile : null;
            Log("Start");
        }

        public OpenPaymentResults OpenPaymentGateway(OpenPaymentArgs args)
        {
            var results = new OpenPaymentResults();
            var missing = string.IsNullOrWhiteSpace(args.merchantId) ? "merchantId"
                : string.IsNullOrWhiteSpace(args.userId) ? "userId"
                : string.IsNullOrWhiteSpace(args.pin) ? "pin" : null;
            if (missing != null)
            {
                results.CWSEvents.Add(new CWSEvent { statusDetails = $"Open failed: {missing} is required" });
                return results;
            }
            var id = Guid.NewGuid().ToString("N");
            lock (_lock) { _gateways.Add(id); }
            results.OpenPaymentData = new OpenPaymentData { paymentGatewayId = id, result = "SUCCESS" };
            Log($"Opened {id} for {args.merchantId}/{args.userId}");
            return results;
        }

        public void ClosePaymentGateway(ClosePaymentArgs args)
        {
            lock (_lock) { _gateways.Remove(args.paymentGatewayId); }
            Log($"Closed {args.paymentGatewayId}");
        }

        public void StartPaymentTransaction(PaymentArgs args, Action<CWSEvent> onEvent, Action<PaymentTransactionResults> onComplete)
        {
            var needsCard = args.transactionType != TransactionType.VOID;
            Run(args.paymentGatewayId, needsCard, onEvent, onComplete, () =>
            {
                if (args.transactionType == TransactionType.SALE && args.cardEntryTypes?.Contains(CardEntryType.MANUALLY_ENTERED) == true)
                {
                    var chanId = Guid.NewGuid().ToString("N");
                    lock (_lock) { _waitingForCardPresent[chanId] = args; }
                    return new PaymentTransactionResults(null, chanId, new[] { "CardPresent" });
                }
                return new PaymentTransactionResults(Process(args));
            });
        }

        public void StartContinuePaymentTransaction(string paymentGatewayId, string chanId, Dictionary<string, string> values,
            Action<CWSEvent> onEvent, Action<PaymentTransactionResults> onComplete)
        {
            Run(paymentGatewayId, false, onEvent, onComplete, () =>
            {
                PaymentArgs args;
                lock (_lock)
                {
                    if (!_waitingForCardPresent.TryGetValue(chanId ?? "", out args))
                    {
                        return new PaymentTransactionResults(Error("DECLINED", $"Unknown channel {chanId}"));
                    }
                    _waitingForCardPresent.Remove(chanId);
                }
                if (!values.TryGetValue("CardPresent", out var present) || present != "true")
                {
                    return new PaymentTransactionResults(Error("FAILED", "CardPresent is required"));
                }
                return new PaymentTransactionResults(Process(args));
            });
        }

        public void StartLinkedRefund(string paymentGatewayId, string originalTransId, TenderType tenderType, string cardType,
            Money amount, string note, Action<CWSEvent> onEvent, Action<PaymentTransactionResults> onComplete)
        {
            var args = new PaymentArgs
            {
                paymentGatewayId = paymentGatewayId,
                originalTransId = originalTransId,
                tenderType = tenderType,
                cardType = cardType,
                baseTransactionAmount = amount,
                transactionType = TransactionType.LINKED_REFUND
            };
            Run(paymentGatewayId, false, onEvent, onComplete, () => new PaymentTransactionResults(Process(args)));
        }

        public void CancelPaymentTransaction(string paymentGatewayId)
        {
            lock (_cancels)
            {
                if (paymentGatewayId != null && _cancels.TryGetValue(paymentGatewayId, out var cancel))
                {
                    cancel.Set();
                }
            }
        }

        /// <summary>Runs one transaction like the reader does: on its own thread, with status events.</summary>
        private void Run(string paymentGatewayId, bool waitForCard, Action<CWSEvent> onEvent, Action<PaymentTransactionResults> onComplete,
            Func<PaymentTransactionResults> process)
        {
            var cancel = new ManualResetEvent(false);
            lock (_cancels) { _cancels[paymentGatewayId ?? ""] = cancel; }
            new Thread(() =>
            {
                PaymentTransactionResults result;
                Notify(onEvent, "Transaction started");
                if (waitForCard)
                {
                    Notify(onEvent, "Insert, swipe or tap card");
                }
                if (waitForCard && cancel.WaitOne(Math.Min(CardDelayMillis, MaxWaitMillis)))
                {
                    result = new PaymentTransactionResults(Error("CANCELLED", "ECLCardReaderCanceled: cancelled at the reader"));
                }
                else
                {
                    Notify(onEvent, "Processing");
                    result = process();
                }
                lock (_cancels) { _cancels.Remove(paymentGatewayId ?? ""); }
                Log($"Complete {result.RawJSON}");
                onComplete(result);
            }) { IsBackground = true }.Start();
        }

        private PaymentTransactionData Process(PaymentArgs args)
        {
            lock (_lock)
            {
                if (args.paymentGatewayId == null || !_gateways.Contains(args.paymentGatewayId))
                {
                    return Error("UNKNOWN", "Payment gateway is not open");
                }
                var cents = args.baseTransactionAmount?.amount ?? 0;
                if (cents <= 0)
                {
                    return Error("FAILED", "Amount must be greater than 0");
                }
                Transaction original = null;
                if (args.transactionType == TransactionType.LINKED_REFUND || args.transactionType == TransactionType.VOID)
                {
                    if (args.originalTransId == null || !_transactions.TryGetValue(args.originalTransId, out original) || original.Voided)
                    {
                        return Error("DECLINED", $"Transaction {args.originalTransId} not found");
                    }
                    if (args.transactionType == TransactionType.LINKED_REFUND && original.Refunded + cents > original.Data.amount.amount)
                    {
                        return Error("DECLINED", "Refund exceeds the original amount");
                    }
                }
                var data = new PaymentTransactionData
                {
                    id = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant(),
                    transactionType = args.transactionType,
                    amount = new Money(CurrencyCode.USD, cents),
                    resultMessage = "APPROVED"
                };
                if (args.transactionType == TransactionType.VOID)
                {
                    original.Voided = true;
                }
                else if (original != null)
                {
                    original.Refunded += cents;
                }
                _transactions[data.id] = new Transaction { Data = data };
                return data;
            }
        }

        private static PaymentTransactionData Error(string resultMessage, string error)
        {
            return new PaymentTransactionData { resultMessage = resultMessage, errors = new[] { error } };
        }

        private void Notify(Action<CWSEvent> onEvent, string status)
        {
            Log(status);
            onEvent(new CWSEvent { statusDetails = status });
        }

        private void Log(string msg)
        {
            if (!string.IsNullOrWhiteSpace(_logFile))
            {
                lock (_cancels) { File.AppendAllText(_logFile, $"{DateTime.Now} {msg}{Environment.NewLine}"); }
            }
        }
    }
}
