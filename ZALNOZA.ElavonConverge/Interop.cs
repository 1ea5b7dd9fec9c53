/*
 * Runs card payments through a CWS gateway client and reports progress and results to a late-bound
 * callback object. Setup configures logging and TLS, starts CWS and opens the gateway, storing the
 * gateway id that ChargeCard, Refund, Void and Cancel pass on; CloseGateway closes it and drops
 * the client. Transactions complete asynchronously: CWS calls NotifyCWSEvent with status events
 * and PaymentComplete with the outcome, which is then forwarded to the callback's
 * TransactionComplete. Log appends to CC_Converge.log only while debugcc.txt exists in the working
 * folder.
 */
using CWSWrapper;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZALNOZA.ElavonConverge
{
	public class Interop
	{
		protected CWS _cws;
		protected string _paymentGatewayID;
		protected string _currentFolder = @"C:\temp\";
		/// <summary>
		/// Status(string) and TransactionComplete(data, string) are bound at runtime, so a callback
		/// lacking them throws when called; both call sites catch and log that.
		/// </summary>
		protected dynamic _callback;

		public string AppID { get; set; }
		public string MerchantID { get; set; }
		public string UserID { get; set; }
		public string PIN { get; set; }
		public string ServerType { get; set; }
		public string LogFile { get; set; }
		public int LogLevel { get; set; }
		public bool PartialApprovalAmountsAllowed { get; set; }

		/// <summary>
		/// Checked on every access, so creating or deleting debugcc.txt turns logging on or off
		/// without a restart.
		/// </summary>
		protected bool LogEnabled { get { return File.Exists(Path.Combine(_currentFolder, "debugcc.txt")); } }

		public string Setup(dynamic callback)
		{
			// With the marker file present, CWS logs at level 4 to elavoncc.log; otherwise
			// whatever LogFile and LogLevel the caller set before Setup are passed to Start.
			if (LogEnabled == true)
			{
				LogLevel = 4;
				LogFile = Path.Combine(_currentFolder, "elavoncc.log");
			}
			Log("Setup" + (callback != null ? " Callback passed" : ""));
			// This setting is process-wide and limits every ServicePointManager connection to TLS
			// 1.1 and 1.2.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			_callback = callback;
			_cws = new CWS();
			_cws.MaxWaitMillis = 195000;
			_cws.Start(LogFile, LogLevel);

			return OpenGateway();
		}

		protected string OpenGateway()
		{
			Log("OpenGateway");
			string result = null;
			var openPaymentArgs = new OpenPaymentArgs()
			{
				app = AppID,
				merchantId = MerchantID,
				userId = UserID,
				pin = PIN,
				paymentGatewayEnvironment = ServerType,
				handleDigitalSignature = false /* We handle a digital signature as Base64PNG through SignatureToBase64PNG */
			};

			var results = _cws.OpenPaymentGateway(openPaymentArgs);

			// The gateway id is stored only on this branch; if opening fails, later transactions
			// send a null id. The returned text is the gateway result, else the first event's
			// statusDetails, else "Failed".
			if (results?.OpenPaymentData != null)
			{
				_paymentGatewayID = results.OpenPaymentData.paymentGatewayId;
				result = results.OpenPaymentData.result;
			}
			else if (results?.CWSEvents?.FirstOrDefault() != null)
			{
				result = results.CWSEvents[0].statusDetails;
			}
			else
			{
				result = "Failed";
			}
			Log($"OpenGateway result: {result}");
			return result;
		}

		public void CloseGateway()
		{
			Log("CloseGateway");
			// After closing, _cws is null, so Setup must run again before any transaction or
			// Cancel, all of which call into _cws.
			if (_paymentGatewayID != null && _cws != null)
			{
				var closePaymentArgs = new ClosePaymentArgs()
				{
					paymentGatewayId = _paymentGatewayID
				};
				_cws.ClosePaymentGateway(closePaymentArgs);
				_paymentGatewayID = null;
				_cws = null;
			}
			_callback = null;
		}

		public void ChargeCard(string cardType, decimal amount, bool manual)
		{
			Log($"ChargeCard cardType: {cardType} amount: {amount} manual: {manual}");
			// The cast truncates toward zero, e.g. 12.345 gives 1234.5 and then 1234 cents.
			var cents = (long)(amount * 100);

			var args = new PaymentArgs()
			{
				paymentGatewayId = _paymentGatewayID,
				partialApprovalAllowed = PartialApprovalAmountsAllowed,
				baseTransactionAmount = new Money(CurrencyCode.USD, cents), //The amount to be transacted
				tenderType = TenderType.CARD,
				transactionType = TransactionType.SALE,
				cardType = cardType
			};
			// When not manual, cardEntryTypes is left unset in the arguments.
			if (manual)
			{
				args.cardEntryTypes = new string[] { CardEntryType.MANUALLY_ENTERED };
			}

			_cws.StartPaymentTransaction(args, NotifyCWSEvent, PaymentComplete);
		}

		public void Cancel()
		{
			Log("Cancel");
			_cws.CancelPaymentTransaction(_paymentGatewayID);
		}

		public void Refund(decimal amount, string transactionID, string cardType)
		{
			Log($"Refund amount: {amount} - transactionID: {transactionID} cardType: {cardType}");
			var cents = (long)(amount * 100);

			var args = new PaymentArgs()
			{
				paymentGatewayId = _paymentGatewayID,
				baseTransactionAmount = new Money(CurrencyCode.USD, cents),
				tenderType = TenderType.CARD,
				transactionType = TransactionType.STANDALONE_REFUND
			};

			// A blank id starts a standalone refund from args; otherwise a linked refund against
			// the original transaction is started with cardType and args goes unused.
			if (string.IsNullOrWhiteSpace(transactionID))
			{
				_cws.StartPaymentTransaction(args, NotifyCWSEvent, PaymentComplete);
			}
			else
			{
				_cws.StartLinkedRefund(_paymentGatewayID,
					transactionID,
					TenderType.CARD,
					cardType,
					new Money(CurrencyCode.USD, cents),
					"",
					NotifyCWSEvent, PaymentComplete);
			}

		}

		public void Void(string transactionID, decimal amount)
		{
			Log($"Void() transactionID: {transactionID} Amount: {amount}");
			var args = new PaymentArgs()
			{
				paymentGatewayId = _paymentGatewayID,
				originalTransId = transactionID,
				baseTransactionAmount = new Money(CurrencyCode.USD, (long)(amount * 100)),
				tenderType = TenderType.CARD,
				transactionType = TransactionType.VOID,
			};

			_cws.StartPaymentTransaction(args, NotifyCWSEvent, PaymentComplete);
		}

		protected void NotifyCWSEvent(CWSEvent cwsEvent)
		{
			Log($"NotifyCWSEvent statusDetails: {cwsEvent?.statusDetails}");
			if (_callback != null)
			{
				// Exceptions from the callback are logged and swallowed so they do not reach the
				// CWS event path.
				try
				{
					Log("NotifyCWSEvent status to be fired.");
					_callback.Status(cwsEvent.statusDetails);
					Log("NotifyCWSEvent status fired.");
				}
				catch (Exception ex)
				{
					Log("NotifyCWSEvent exception", ex);
				}
			}
		}

		protected void PaymentComplete(PaymentTransactionResults result)
		{
			Log($"PaymentComplete {result?.RawJSON}");
			var chanId = result.getChanId();
			var data = result.PaymentTransactionData;
			var reqs = result.getRequiredInformation();
			// if optional information is required, then you can process it here and call continue. 
			// For example, the CardPresent case results in required information for the gateway,
			// Normally the credentials are passed in your OpenPaymentGateway call, but this allows use of your credentials
			// for a one-off...or in this case a required value that you need to provide for a successful gateway call
			if (reqs != null)
			{
				// When the gateway asks for CardPresent, the same channel is continued with
				// CardPresent=true and PaymentComplete runs again for the continued transaction,
				// so the callback hears only that later result.
				if (reqs.Where(r => r == "CardPresent").Count() > 0)
				{
					var dict = new Dictionary<string, string>();
					dict["CardPresent"] = "true";
					_cws.StartContinuePaymentTransaction(_paymentGatewayID, chanId, dict, NotifyCWSEvent, PaymentComplete);
					return;
				}
			}
			if (_callback != null)
			{
				if (data != null)
				{
					try
					{
						// The checks run in order: with resultMessage "FAILED" and errors[0] "X"
						// the message becomes "FAILED: X", so a reader cancel reported as FAILED
						// or UNKNOWN never gets the cancellation text.
						if (data.errors?.Length > 0)
						{
							if (data.resultMessage == "UNKNOWN")
							{
								data.resultMessage = data.errors[0];
							}
							else if (data.resultMessage == "FAILED")
							{
								data.resultMessage = "FAILED: " + data.errors[0];
							}
							else if (data.errors[0].Contains("ECLCardReaderCanceled"))
							{
								data.resultMessage = "Transaction was cancelled";
							}
							else
							{
								data.resultMessage = $"ERROR: {data.errors[0]}";
							}
						}
						Log("PaymentComplete - TransactionComplete callback");
						_callback.TransactionComplete(data, "");
					}
					catch (Exception ex)
					{
						Log("PaymentComplete exception", ex);
					}
				}
				else
				{
					try
					{
						Log("PaymentComplete - TransactionComplete callback, Unknown Error");
						// With no transaction data the error text goes in the second argument,
						// which is empty on the success path.
						_callback.TransactionComplete(null, "Unknown Error");
					}
					catch (Exception ex)
					{
						Log("PaymentComplete exception", ex);
					}
				}
			}
		}

		protected void Log(string msg)
		{
			// Any failure while creating the folder or writing the file is ignored, so logging
			// never throws to callers.
			try
			{
				if (LogEnabled == true)
				{
					if (!Directory.Exists(_currentFolder))
					{
						Directory.CreateDirectory(_currentFolder);
					}
					var path = Path.Combine(_currentFolder, "CC_Converge.log");
					File.AppendAllText(path, $"{DateTime.Now} - {msg}\r\n");
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ex must be non-null; only its Message is written, without a stack trace.
		/// </summary>
		protected void Log(string msg, Exception ex)
		{
			Log(msg);
			Log(ex.Message);
		}

		public string SignatureToBase64PNG(string sig)
		{
			// The UTF-8 bytes of sig are loaded into IngenicoSignature, drawn as PNG into a temp
			// file, and read back as Base64; an exception from Load propagates, while one from
			// drawing or reading returns "".
			var tempPath = Path.GetTempFileName();
			byte[] bytes = Encoding.UTF8.GetBytes(sig);
			IngenicoSignature.Load(bytes, bytes.Length, true);
			string result = "";
			try
			{
				IngenicoSignature.Draw(tempPath, ImageFormat.Png);
				result = Convert.ToBase64String(File.ReadAllBytes(tempPath));
				File.Delete(tempPath);
				return result;
			}
			catch (Exception)
			{
			}
			return result;
		}

		public string SignatureToBase64Bitmap(string sig)
		{
			// Same steps as SignatureToBase64PNG, but the image is drawn in BMP format.
			var tempPath = Path.GetTempFileName();
			byte[] bytes = Encoding.UTF8.GetBytes(sig);
			IngenicoSignature.Load(bytes, bytes.Length, true);
			string result = "";
			try
			{
				IngenicoSignature.Draw(tempPath, ImageFormat.Bmp);
				result = Convert.ToBase64String(File.ReadAllBytes(tempPath));
				File.Delete(tempPath);
				return result;
			}
			catch (Exception)
			{
			}
			return result;
		}
	}
}
