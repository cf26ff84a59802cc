/*
 * Wraps the Stripe .NET SDK for the app's payment work: verifying webhook payloads, building
 * mobile payment sheets, charging card payment methods, cancelling and refunding payment intents,
 * creating and checking connected accounts, and reading balances and creating payouts for them.
 * The constructor writes the secret key into the process-wide StripeConfiguration.ApiKey, so each
 * SDK service the methods create with new uses that key; some methods set it again before calling.
 * Decimal amounts in major units are checked with CurrencyConversionHelper.IsSupportedCurrency and
 * then converted with ConvertToSmallestUnit, while CreateTopUp and WithdrawFundsAsync take amounts
 * already in smallest units. Calls meant for a connected account pass
 * RequestOptions.StripeAccount, so Stripe runs them as that account instead of the platform.
 */
using Solvono.DataObject.DTOs.Stripe;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Enums;
using Solvono.Shared.Helpers.CalculateCharges;
using Microsoft.Extensions.Configuration;
using Stripe;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

using Charge = Stripe.Charge;
using Token = Stripe.Token;
using Customer = Stripe.Customer;

namespace Solvono.Infrastructure.Services.Stripe
{
    public class StripeService : IStripeService
    {
        /// <summary>
        /// Supplies the secret key, which the constructor, CreateWithdrawPayoutAsync and
        /// WithdrawFundsAsync each write into the global SDK configuration.
        /// </summary>
        private readonly Shared.Models.Stripe.StripeSettings _stripeSettings;
        /// <summary>
        /// Publishable key handed back to mobile clients by CreatePaymentSheet; the IConfiguration
        /// indexer yields null when "StripeSettings:PublicKey" is absent, and that null is then
        /// returned as-is.
        /// </summary>
        private readonly string _publicKey;
        /// <summary>
        /// Webhook signing secret read from "StripeSettings:WebhookSecret"; VerifyWebhookEvent is
        /// its only reader.
        /// </summary>
        private readonly string _endpointSecret;

        public StripeService(Shared.Models.Stripe.StripeSettings stripeSettings, IConfiguration configuration)
        {
            _stripeSettings = stripeSettings;
            // StripeConfiguration.ApiKey is static, so this assignment applies to every instance
            // and to any other SDK use in the process; whichever instance is constructed last
            // decides the key.
            StripeConfiguration.ApiKey = _stripeSettings.SecretKey;
            _publicKey = configuration["StripeSettings:PublicKey"];
            _endpointSecret = configuration["StripeSettings:WebhookSecret"];
           
        }

        /// <summary>
        /// ConstructEvent checks the signature header against the exact raw body using the endpoint
        /// secret and throws StripeException on a mismatch, so json must be the unmodified request
        /// body; re-serializing it changes the signed bytes. Passing throwOnApiVersionMismatch
        /// false lets events sent with an API version other than the SDK's be parsed instead of
        /// rejected.
        /// </summary>
        public Event VerifyWebhookEvent(string json, string signatureHeader)
        {
            return EventUtility.ConstructEvent(json, signatureHeader, _endpointSecret, throwOnApiVersionMismatch: false);
        }
        /// <summary>
        /// Creates a payout for a connected account, sending the account ID both as the payout
        /// Destination and as the Stripe-Account request header; the amount goes through the same
        /// currency validation and smallest-unit conversion as CreateWithdrawPayoutAsync.
        /// </summary>
        public async Task<Payout> CreateWithdrawPayoutAsync1(decimal amount, string currency, string stripeAccountId, string StatementDescriptor, CancellationToken cancellationToken)
        {
            try
            {

                // Validate the currency
                if (!CurrencyConversionHelper.IsSupportedCurrency(currency))
                {
                    // The currency check runs before any API call, so an unsupported currency
                    // creates nothing in Stripe.
                    throw new Exception($"Currency '{currency}' is not supported.");
                }

                // Convert amount to the smallest unit based on the currency
                var amountInSmallestUnit = CurrencyConversionHelper.ConvertToSmallestUnit(amount, currency);

                // The metadata entry stores the enum name, "Payout", on the payout object, and
                // Stripe returns it on later reads and events for that payout.
                var payoutOptions = new PayoutCreateOptions
                {
                    Amount = amountInSmallestUnit,
                    Currency = currency, // Preferred currency for payout
                    Destination = stripeAccountId, // Stripe connected account ID of the user
                    StatementDescriptor = StatementDescriptor,
                    Metadata = new Dictionary<string, string>
                       {
                        { "TransactionType", GlobalEnums.TransactionType.Payout.ToString() }
                    }
                };
              // Running the call as the connected account makes the payout draw on that account's
              // balance rather than the platform's.
              var req=  new RequestOptions
                {
                    StripeAccount = stripeAccountId
                };
                var payoutService = new PayoutService();
                var payout = await payoutService.CreateAsync(payoutOptions, req);
               
                return payout; // Returns the created payout

            }
            catch (StripeException ex)
            {
                // A bare throw keeps the original StripeException and its stack trace, so this
                // catch does not change what callers see.
                throw;
            }

        }
        /// <summary>
        /// Creates a payout from a connected account's own balance: without a Destination, Stripe
        /// sends it to that account's default external account for the currency. The flow is
        /// validate currency, convert to smallest units, build options with the Payout metadata
        /// tag, then call PayoutService with the account header.
        /// </summary>
        public async Task<Payout> CreateWithdrawPayoutAsync(decimal amount, string currency, string stripeAccountId, string statementDescriptor, CancellationToken cancellationToken)
        {
            try
            {
                // Ensure the global Stripe API key is set
                StripeConfiguration.ApiKey = _stripeSettings.SecretKey;

                // Validate the currency
                if (!CurrencyConversionHelper.IsSupportedCurrency(currency))
                {
                    throw new Exception($"Currency '{currency}' is not supported.");
                }

                // Convert amount to the smallest unit based on the currency
                var amountInSmallestUnit = CurrencyConversionHelper.ConvertToSmallestUnit(amount, currency);

                // Create payout options (without Destination since payout is on the same Stripe account)
                var payoutOptions = new PayoutCreateOptions
                {
                    Amount = amountInSmallestUnit,
                    Currency = currency, // Preferred currency for payout
                    StatementDescriptor = statementDescriptor, // Optional: Custom statement descriptor
                    Metadata = new Dictionary<string, string>
                    {
                        { "TransactionType", GlobalEnums.TransactionType.Payout.ToString() }
                    }
                };

                // Specify RequestOptions for the connected Stripe account
                var requestOptions = new RequestOptions
                {
                    StripeAccount = stripeAccountId
                };

                // Create the payout using the Payout service
                var payoutService = new PayoutService();
                // Stripe API errors such as an insufficient available balance surface here as
                // StripeException and pass through the catches unchanged.
                var payout = await payoutService.CreateAsync(payoutOptions, requestOptions);

                return payout; // Returns the created payout
            }
            catch (StripeException ex)
            {
                // Both catch blocks rethrow with throw, so callers receive the original exception
                // types, including the unsupported-currency Exception.
                throw;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Synchronous call that adds funds to the platform account's balance, since no
        /// RequestOptions are passed; the amount must already be in the smallest currency unit. It
        /// returns the top-up ID, or null when Stripe rejects the request, so callers have to check
        /// for null; non-Stripe exceptions still propagate.
        /// </summary>
        public string CreateTopUp(long amount, string currency, string description)
        {
            try
            {
                var topUpOptions = new TopupCreateOptions
                {
                    Amount = amount, // Amount in cents
                    Currency = currency,
                    Description = description,
                    StatementDescriptor = "Top-up"
                };
                var topUpService = new TopupService();
                var topUp = topUpService.Create(topUpOptions);
                return topUp.Id; // Return top-up ID on success
            }
            catch (StripeException e)
            {
                // The Stripe error is written only to the console; the caller learns of the
                // failure solely through the null return.
                Console.WriteLine("Error creating top-up: " + e.Message);
                return null;
            }
        }
      
        /// <summary>
        /// Prepares the values a mobile payment sheet needs: it validates and converts the amount,
        /// finds or creates a Stripe customer by email, creates an ephemeral key scoped to that
        /// customer, then creates a PaymentIntent tagged with the transaction type, user ID and
        /// order ID. The customer lookup has to finish before the key and intent, because both are
        /// tied to customer.Id.
        /// </summary>
        public async Task<PaymentSheetCreateResponse> CreatePaymentSheet(
       string userAppMail, Guid UserId, decimal amount, string currency, GlobalEnums.TransactionType transactionType, Guid? OrderId, CancellationToken cancellationToken)
        {
            // Check if the currency is supported
            if (!CurrencyConversionHelper.IsSupportedCurrency(currency))
            {
                throw new Exception($"Currency '{currency}' is not supported.");
            }

            var amountInSmallestUnit = CurrencyConversionHelper.ConvertToSmallestUnit(amount, currency);

            var customerService = new CustomerService();
            var ephemeralKeyService = new EphemeralKeyService();
            var paymentIntentService = new PaymentIntentService();

            // Search for an existing customer by email
            var existingCustomers = await customerService.ListAsync(new CustomerListOptions
            {
                Email = userAppMail
            }, null, cancellationToken);


            // When several customers share the email, First() takes the first entry of the
            // returned page; Stripe lists newest first, so the most recently created customer is
            // chosen.
            Customer customer;
            if (existingCustomers.Data.Count > 0)
            {
                // Use the existing customer
                customer = existingCustomers.Data.First();
            }
            else
            {
                // Create a new customer
                var customerOptions = new CustomerCreateOptions
                {
                    Email = userAppMail,
                };
                // Reached only when the email lookup returned nothing; the new customer carries
                // just the email.
                customer = await customerService.CreateAsync(customerOptions, null, cancellationToken);
            }

            // Stripe requires an explicit API version when creating ephemeral keys, and the client
            // SDK that receives the key must work with that version.
            var keyOptions = new EphemeralKeyCreateOptions
            {
                Customer = customer.Id,
                StripeVersion = "2024-06-20"
            };
            // Only the key's Secret leaves this method; it lets the client act on this one
            // customer's payment methods.
            var ephemeralKey = await ephemeralKeyService.CreateAsync(keyOptions, null, cancellationToken);

            // Create the PaymentIntent with the correct currency and amount
            var paymentIntentOptions = new PaymentIntentCreateOptions
            {
                Amount = amountInSmallestUnit, // Amount in the smallest unit of the specified currency
                Currency = currency, // Use the specified currency
                Customer = customer.Id,
                Metadata = new Dictionary<string, string>()

                {
                    { "transactionType", transactionType.ToString()},
                    { "user_id", UserId.ToString() }
                },
                AutomaticPaymentMethods = new PaymentIntentAutomaticPaymentMethodsOptions
                {
                    Enabled = true,
                }
            };

            // Order transactions require OrderId: the ! only silences the nullable warning, and
            // .Value throws InvalidOperationException when it is null. That happens after the
            // customer and ephemeral key have already been created in Stripe.
            if (transactionType == GlobalEnums.TransactionType.Order)
            {
                paymentIntentOptions.Metadata.Add("order_id", OrderId!.Value.ToString());
            }
            else
            {
                // Non-order transaction types write an empty order_id rather than omitting the
                // key.
                paymentIntentOptions.Metadata.Add("order_id", "");
            }

            // Automatic payment methods let Stripe choose which methods the sheet offers, based on
            // the account's settings and the currency.
            var paymentIntent = await paymentIntentService.CreateAsync(paymentIntentOptions, null, cancellationToken);

            // The PaymentIntent property carries the client secret, not the ID; the ID travels
            // separately in PaymentIntentId.
            return new PaymentSheetCreateResponse
            {
                PaymentIntentId = paymentIntent.Id,
                PaymentIntent = paymentIntent.ClientSecret,
                EphemeralKey = ephemeralKey.Secret,
                Customer = customer.Id,
                PublishableKey = _publicKey
            };
        }
        /// <summary>
        /// Turns a card token into a PaymentMethod and returns the new method's ID. The lookup
        /// confirms the token exists and is a card token before anything is created; an unknown ID
        /// normally surfaces as a StripeException from GetAsync. The created method is not attached
        /// to a customer here, and CreateAndConfirmPaymentIntent needs a method whose CustomerId is
        /// set.
        /// </summary>
        public async Task<string> GetPaymentMethodIdFromToken(string tokenId, CancellationToken cancellationToken = default)
        {
            var tokenService = new global::Stripe.TokenService();


            var token = await tokenService.GetAsync(tokenId, cancellationToken: cancellationToken);
            if (token == null)
            {
                throw new Exception($"Token with ID '{tokenId}' was not found.");
            }

            // Non-card tokens are rejected before any PaymentMethod is created.
            if (token.Type != "card")
            {
                throw new Exception($"Invalid token type. Expected 'card' but got '{token.Type}'.");
            }


            // Step 2: Create a PaymentMethod using the token
            var paymentMethodService = new PaymentMethodService();

            var paymentMethodOptions = new PaymentMethodCreateOptions
            {
                Type = "card",
                Card = new PaymentMethodCardOptions
                {
                    Token = tokenId,
                }
            };
            // Creating the method from the token consumes it, so the same token ID cannot be used
            // to create another payment method.
            var paymentMethod = await paymentMethodService.CreateAsync(paymentMethodOptions, cancellationToken: cancellationToken);

            if (paymentMethod is not null)
            {
                return paymentMethod.Id;
            }
            else
            {
                throw new Exception("Failed to create a payment method using the provided token. Please try again.");
            }
        }
        /// <summary>
        /// Charges a saved payment method in one call and returns the PaymentIntent ID only when
        /// Stripe reports "succeeded". The method is loaded first to learn its customer, and that
        /// customer's email must equal userAppEmail before any money moves.
        /// </summary>
        public async Task<string> CreateAndConfirmPaymentIntent(decimal amount, string currency, string paymentMethodId, string userAppEmail, CancellationToken cancellationToken = default)
        {
            if (!CurrencyConversionHelper.IsSupportedCurrency(currency))
            {
                throw new Exception($"Currency '{currency}' is not supported.");
            }
            var amountInSmallestUnit = CurrencyConversionHelper.ConvertToSmallestUnit(amount, currency);

            var paymentMethodService = new PaymentMethodService();
            var paymentMethod = await paymentMethodService.GetAsync(
              paymentMethodId,
              cancellationToken: cancellationToken);

            var customerService = new CustomerService();

            // Retrieve the customer associated with the PaymentMethod
            var customer = await customerService.GetAsync(
                paymentMethod.CustomerId,
                cancellationToken: cancellationToken);

            if(customer.Email != userAppEmail)
            {
                throw new Exception("Payment failed: Payment method id email and customer email do not match!");
            }

            // Confirm = true creates and confirms the intent in one request, and AllowRedirects
            // "never" limits confirmation to methods that need no redirect. The currency is
            // lower-cased here, unlike in the other methods.
            var options = new PaymentIntentCreateOptions
            {
                Amount = amountInSmallestUnit,
                Currency = currency.ToLower(),
                PaymentMethod = paymentMethodId,
                Customer = paymentMethod.CustomerId,
                ReceiptEmail = userAppEmail,
                AutomaticPaymentMethods = new PaymentIntentAutomaticPaymentMethodsOptions
                {
                    AllowRedirects = "never",
                    Enabled = true,
                },
                Confirm = true,
            };
            var service = new PaymentIntentService();
            // Card declines normally arrive as a StripeException from this call, before the status
            // check runs.
            var paymentIntent = await service.CreateAsync(options, cancellationToken: cancellationToken);

            if (paymentIntent.Status == "succeeded")
            {
                return paymentIntent.Id;
            }
            else
            {
                // Any other status, for example "requires_action" when the card needs
                // authentication, ends in this exception, and the intent stays in Stripe without
                // being cancelled.
                throw new Exception($"Payment failed: {paymentIntent.LastPaymentError?.Message}");
            }
        }
  
        /// <summary>
        /// Cancels a PaymentIntent that has not completed; for an intent with an authorized but
        /// uncaptured amount this releases the hold. Stripe rejects cancelling intents in final
        /// states such as "succeeded", and that StripeException is wrapped in an
        /// ApplicationException with the original as InnerException.
        /// </summary>
        public async Task CancelPaymentIntentAsync(string paymentIntentId, CancellationToken cancellationToken = default)
        {
            try
            {
                var service = new PaymentIntentService();

                // Cancel the PaymentIntent (this releases the hold on the card)
                await service.CancelAsync(
                    paymentIntentId,
                    new PaymentIntentCancelOptions
                    {
                        CancellationReason = "order unable to place!",
                    },
                    cancellationToken: cancellationToken
                );
            }
            catch (StripeException ex)
            {
                throw new ApplicationException($"Failed to cancel PaymentIntent with ID {paymentIntentId}.", ex);
            }
        }
        /// <summary>
        /// Refunds a succeeded PaymentIntent and returns the refund ID. A refundAmount of 0 or less
        /// refunds the intent's full Amount; a positive value is multiplied by 100 and cast to
        /// long, which truncates: 12.34 becomes 1234 and 12.345 also becomes 1234. With
        /// refundAmount 0 on an intent whose Amount is 5000, the refund is 5000.
        /// </summary>
        public async Task<string> RefundPaymentIntentAsync(string paymentIntentId, decimal refundAmount = 0, CancellationToken cancellationToken = default)
        {
            var paymentIntentService = new PaymentIntentService();
            var refundService = new RefundService();

            try
            {
                // Retrieve the PaymentIntent to check its status and amount
                var paymentIntent = await paymentIntentService.GetAsync(paymentIntentId, cancellationToken: cancellationToken);

                // The intent is read first so that intents in any other status fail with a message
                // naming that status instead of a Stripe error.
                if (paymentIntent.Status == "succeeded")
                {
                    // Create the refund request
                    var refundOptions = new RefundCreateOptions
                    {
                        PaymentIntent = paymentIntentId,
                       Amount = refundAmount > 0 ? (long)(refundAmount * 100) : paymentIntent.Amount // Full refund if refundAmount is 0
                    };


                    var refund = await refundService.CreateAsync(refundOptions, cancellationToken: cancellationToken);
                    return refund.Id; // Return the Refund ID for reference if needed
                }
                else
                {
                    throw new Exception($"PaymentIntent {paymentIntentId} cannot be refunded. Status: {paymentIntent.Status}");
                }
            }
            catch (Exception ex)
            {
                // This catch also traps the status exception thrown above and wraps everything in
                // a plain Exception that keeps only the message; the inner exception and the
                // StripeException type are lost to callers.
                throw new Exception($"Error occurred while refunding PaymentIntent {paymentIntentId}: {ex.Message}");
            }
        }

        /// <summary>
        /// Marks a PaymentIntent with a "deleted" metadata flag and then cancels it, returning the
        /// cancelled intent's status, "canceled" on success. The two calls are separate requests:
        /// if cancellation fails, the flag is already saved. The token is not passed to either
        /// call.
        /// </summary>
        public async Task<string> CancelUnpaidTransaction(string paymentIntentId, CancellationToken cancellationToken)
        {
            var service = new PaymentIntentService();

            // Step 1: Update the metadata to mark it as deleted
            var updateOptions = new PaymentIntentUpdateOptions
            {
                Metadata = new Dictionary<string, string>
                  {
                      { "deleted", "true" } // Custom flag to mark as deleted
                  }
            };

            await service.UpdateAsync(paymentIntentId, updateOptions);

            // Step 2: Attempt to cancel the PaymentIntent
            var cancelOptions = new PaymentIntentCancelOptions();
            // CancelAsync returns the PaymentIntent itself; the variable named refund holds that
            // intent, not a refund.
            var refund = await service.CancelAsync(paymentIntentId, cancelOptions);

            // Step 3: Return the status
            return refund.Status;
        }


        /// <summary>
        /// Creates an Express connected account for an individual from just an email and returns
        /// its ID, without producing an onboarding link.
        /// </summary>
        public async Task<string> CreateStripeAccountIdAsync1(string userEmail)
        {
            try
            {
                var accountService = new AccountService();
                var accountOptions = new AccountCreateOptions
                {
                    Type = "express", // The account type, either "standard" or "express"
                    Email = userEmail, // User email, which Stripe can use for account verification
                    BusinessType = "individual" // This is typically for individuals, can change based on the use case
                };

                // The StripeException from a rejected create is rethrown below as a plain
                // Exception that keeps it as InnerException.
                var account = await accountService.CreateAsync(accountOptions);
                return account.Id; // Return the Stripe account ID
            }
            catch (StripeException ex)
            {
                throw new Exception("Failed to create Stripe account: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a US Express connected account for an individual, requesting the card_payments
        /// and transfers capabilities, then creates an onboarding account link and returns only the
        /// account ID. Both steps are separate requests.
        /// </summary>
        public async Task<string> CreateStripeAccountIdAsync(string userEmail)
        {
            try
            {
                // Create the connected account
                var options = new AccountCreateOptions
                {
                    Type = "express",
                    Email = userEmail,
                    BusinessType = "individual", // Set the business type to "individual"
                    Country = "US",
                    BusinessProfile = new AccountBusinessProfileOptions
                    {
                        Mcc = "5812", // Merchant Category Code (e.g., "5812" for restaurants)
                        Url = "https://your-website.com"
                    },
                    Capabilities = new AccountCapabilitiesOptions
                    {
                        CardPayments = new AccountCapabilitiesCardPaymentsOptions { Requested = true },
                        Transfers = new AccountCapabilitiesTransfersOptions { Requested = true }
                    },
                };

                var service = new AccountService();
                var account = await service.CreateAsync(options);

                // Create an account link for onboarding
                var linkOptions = new AccountLinkCreateOptions
                {
                    Account = account.Id,
                    RefreshUrl = "https://dashboard.stripe.com/test/connect/accounts", // Where users will be redirected if they need to re-onboard
                    ReturnUrl = "https://dashboard.stripe.com/test/connect/accounts", // Where users will be redirected after onboarding
                    Type = "account_onboarding",
                };
                var linkService = new AccountLinkService();
                // If link creation fails, the account created above already exists while the
                // caller gets an exception, so a retry creates a second account.
                var link = await linkService.CreateAsync(linkOptions);

                return account.Id; // Return the Stripe account ID
            }
            catch (StripeException ex)
            {
                // Catch clauses are tested in order, so Stripe errors get this message and only
                // non-Stripe errors reach the general one below.
                throw new Exception("Failed to create Stripe account: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create Stripe account due to a general error.", ex);
            }

        }

        /// <summary>
        /// Creates an Express individual account with fixed personal, address, birth date and tax
        /// details plus the user's email, requests card_payments and transfers, creates an
        /// onboarding link, and returns the account ID.
        /// </summary>
        public async Task<string> CreateStripeAccountAsync(Guid userId, string userEmail)
        {
           try
            {
                var accountService = new AccountService();
                var options = new AccountCreateOptions
                {
                    Type = "express",
                    Email = userEmail,
                    BusinessType = "individual",
                    Individual = new AccountIndividualOptions
                    {
                        FirstName = "Test",
                        LastName = "User",
                        Email = userEmail,
                        Phone = "+18005551234",
                        Address = new AddressOptions
                        {
                            Line1 = "123 Test St",
                            City = "San Francisco",
                            State = "CA",
                            PostalCode = "94111",
                            Country = "US"
                        },
                        Dob = new DobOptions
                        {
                            Day = 1,
                            Month = 1,
                            Year = 1990
                        },
                        SsnLast4 = "0000"
                    },
                    Capabilities = new AccountCapabilitiesOptions
                    {
                        CardPayments = new AccountCapabilitiesCardPaymentsOptions { Requested = true },
                        Transfers = new AccountCapabilitiesTransfersOptions { Requested = true }
                    }
                };

                var account = await accountService.CreateAsync(options);

                // Generate onboarding link
                var linkOptions = new AccountLinkCreateOptions
                {
                    Account = account.Id,
                    RefreshUrl = "https://yourdomain.com/stripe/reauth",
                    ReturnUrl = "https://yourdomain.com/stripe/return",
                    Type = "account_onboarding",
                };

                var linkService = new AccountLinkService();
                await linkService.CreateAsync(linkOptions);

                return account.Id;
            }
            catch (StripeException ex)
            {
                // The rethrown Exception keeps only StripeError.Message and no inner exception; an
                // exception thrown inside a catch clause is not caught by the sibling catch below.
                throw new Exception("Stripe error: " + ex.StripeError.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create Stripe account: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the account has no DisabledReason and its card_payments,
        /// transfers and paynow_payments capabilities all read "active". A capability that was
        /// never requested comes back null, which makes the result false; a null Requirements or
        /// Capabilities object throws and is wrapped by the general catch.
        /// </summary>
        public async Task<bool> IsStripeAccountOnboardingCompleteAsync(string stripeAccountId)
        {
            try
            {
                var service = new AccountService();
                var account = await service.GetAsync(stripeAccountId);

                // Check if the account has a disabled reason, meaning onboarding is incomplete
                // Check the capabilities and requirements to ensure they're complete
                if (account.Requirements.DisabledReason == null &&
                    account.Capabilities.CardPayments == "active" &&
                    account.Capabilities.Transfers == "active" &&
                    account.Capabilities.PaynowPayments == "active")
                {
                    return true; // Onboarding is complete
                }

                return false; // Onboarding is incomplete
            }
            catch (StripeException ex)
            {
                throw new Exception("Failed to check Stripe account onboarding: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check Stripe account onboarding due to a general error.", ex);
            }
        }

        /// <summary>
        /// Runs exactly the same read-only onboarding check as
        /// IsStripeAccountOnboardingCompleteAsync and changes nothing on the account.
        /// </summary>
        public async Task<bool> UpdateStrinpAccountByIdAsync(string stripeAccountId)
        {
            try
            {
                var service = new AccountService();
                var account = await service.GetAsync(stripeAccountId);

                // Check if the account has a disabled reason, meaning onboarding is incomplete
                // Check the capabilities and requirements to ensure they're complete
                if (account.Requirements.DisabledReason == null &&
                    account.Capabilities.CardPayments == "active" &&
                    account.Capabilities.Transfers == "active" &&
                    account.Capabilities.PaynowPayments == "active")
                {
                    return true; // Onboarding is complete
                }

                return false; // Onboarding is incomplete
            }
            catch (StripeException ex)
            {
                throw new Exception("Failed to check Stripe account onboarding: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check Stripe account onboarding due to a general error.", ex);
            }
        }

        /// <summary>
        /// Creates a charge through the Charges API; only dto.Amount is read, converted as USD,
        /// while the currency, description and source token are fixed values.
        /// </summary>
        public async Task<Charge> MakePaymentAsync(PaymentRequestDto dto)
        {
            try
            {

                var amountInSmallestUnit = CurrencyConversionHelper.ConvertToSmallestUnit(dto.Amount,"USD");
                var options = new ChargeCreateOptions
                {
                    Amount = amountInSmallestUnit,
                    Currency = "usd",
                    Description = "Test product",
                    Source = "tok_visa" // Test token for Stripe
                };
                var service = new ChargeService();
                var charge = await service.CreateAsync(options);
                return charge;
            }
            catch (StripeException ex)
            {
                throw new Exception("Stripe error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads a connected account's balance by sending its ID as the Stripe-Account header. The
        /// console lines index [0] into the Available and Pending lists, so an empty list throws
        /// ArgumentOutOfRangeException; it is logged by the general catch and rethrown unchanged.
        /// </summary>
        public async Task<Balance> GetConnectedAccountBalanceAsync(string connectedAccountId)
        {

            try
            {
              var ac =  new BalanceService();
               var req = new RequestOptions
                {
                    StripeAccount = connectedAccountId // Connected account (seller) Stripe ID
                };
                var balance = await ac.GetAsync(req);

                Console.WriteLine("Available balance: " + balance.Available[0].Amount.ToString());
                Console.WriteLine("Pending balance: " + balance.Pending[0].Amount.ToString());
                return balance;
            }
            catch (StripeException ex)
            {
                Console.WriteLine("Stripe error: " + ex.Message);
                throw; 
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Pays out from a connected account after checking its available USD balance;
        /// amountInCents must already be in cents. With 5000 available, a request for 6000 returns
        /// false before any payout is created, while a request for 5000 goes ahead.
        /// </summary>
        public async Task<bool> WithdrawFundsAsync(string stripeAccountId, long amountInCents)
        {
            StripeConfiguration.ApiKey = _stripeSettings.SecretKey;

            var amountInSmallestUnit = amountInCents;


            // Retrieve account balance

            var balanceService = new global::Stripe.BalanceService();
            var requestOptions = new RequestOptions
            {
                StripeAccount = stripeAccountId // Seller's account
            };
            var balance = await balanceService.GetAsync(requestOptions);

            // A missing "usd" entry counts as 0 available, so every positive request then returns
            // false; balances held in other currencies are ignored.
            var availableBalance = balance.Available.FirstOrDefault(b => b.Currency == "usd")?.Amount ?? 0;

            // Ensure sufficient balance for withdrawal
            if (availableBalance < amountInSmallestUnit)
            {
                return false; // Insufficient funds
            }

            // Create a payout (withdrawal to bank account)
            var payoutService = new PayoutService();
            var payoutOptions = new PayoutCreateOptions
            {
                Amount = amountInSmallestUnit,
                Currency = "usd",
                Description = "User withdrawal"
            };
            // The same requestOptions run the payout on the connected account, drawing on the
            // balance just checked.
            var payout = await payoutService.CreateAsync(payoutOptions, requestOptions);

            // True only for "paid" or "in_transit"; a payout created in any other status, such as
            // "pending", still exists in Stripe although this method returns false.
            return payout.Status == "paid" || payout.Status == "in_transit";

        }

    }


}
