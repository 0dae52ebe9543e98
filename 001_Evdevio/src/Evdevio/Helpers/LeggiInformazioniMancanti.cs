/*
 * Fetches barber and client settings from HTTP endpoints and returns them as raw text, parsed
 * bools, ints or dates, or Newtonsoft-deserialized models. Many reads pass through three layers. A
 * public wrapper calls a middle layer, which checks the MonkeyCache Barrel under a key built from
 * an id and otherwise runs the request under a Polly retry policy. An inner layer sends one JSON
 * POST. The inner layer lets network exceptions escape so the policy retries them, and turns other
 * exceptions into an empty value that the policy counts as success. The boolean readers share the
 * static letturaFallita flag to decide whether to cache.
 */
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using Prism;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Helpers
{
    /// <summary>
    /// Static class with no instances. Its only own state is letturaFallita; everything else it
    /// reads or writes lives in App, Settings and the shared Barrel cache, so results from one
    /// method can be served to later calls of the same method through the cache.
    /// </summary>
    public static class LeggiInformazioniMancanti
    {
        /// <summary>
        /// Shared by the eight cached boolean readers (Ecommerce, FE, SceltaPostazioneConFoto,
        /// ConGalleriaFoto, MultiSelezione, AppPersonalizzata, PayPal, RitiroInNegozio). Each inner
        /// method clears it at the start of every attempt and sets it when it swallows an error.
        /// The middle method also sets it when the retry policy gives up, and writes to the cache
        /// only while it is false. Because it is a single static field, overlapping calls read and
        /// write the same value.
        /// </summary>
        private static bool letturaFallita;

        /// <summary>
        /// Fetches the barber name in one attempt, with no cache and no retry policy, and writes a
        /// non-empty reply to Settings.NomeBarbiere. When offline, or when the request throws
        /// anything, the stored name is left as it was.
        /// </summary>
        public static async Task LeggiNomeBarbiere()
        {
            // When NetworkCheck.IsInternet returns false, nothing is requested and the method
            // returns without any feedback.
            if (NetworkCheck.IsInternet())
            {
                var risultato = "";
                Exception error = null;

                // This catch takes every exception, network ones included, because no retry policy
                // wraps this call; a failed request just ends in the analytics event below.
                try
                {
                    // A new HttpClient is created for this single request and disposed when the
                    // using block ends, so default headers added to it affect only this call.
                    using (var client = new HttpClient())
                    {
                        var baseURL = "https://functions.example/api/LeggiNomeBarbiere";
                        // Every request in this class carries the x-functions-key header; it is
                        // added per client because each client lives for one call only.
                        client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                        // The body is a one-field JSON object with the barber id as text, e.g.
                        // App.ID_Barbiere 7 serializes to {"id":"7"}.
                        var json = new Dictionary<string, string>
                        {
                            { "id", App.ID_Barbiere.ToString()},
                        };
                        var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                        // The URL goes through Settings.Indirizzo before posting; string.Format
                        // with no arguments returns the text unchanged, since it contains no
                        // format items.
                        var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                        risultato = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                // Failure is only logged to analytics; unlike the retried readers there is no
                // vibration and no alert.
                if (error != null)
                {
                    Analytics.TrackEvent("LeggiNomeBarbiere | Errore collegamento");
                }
                else
                {
                    // An empty body leaves Settings.NomeBarbiere untouched, so a blank reply never
                    // clears a name stored earlier.
                    if (risultato != "")
                    {
                        Settings.NomeBarbiere = risultato;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the "anno|mese|giorno" text from LeggiDataUltimaDisponibile into a DateTime. new
        /// DateTime(1, 1, 1), equal to DateTime.MinValue, stands for "no date": it is returned for
        /// the explicit marker, for an empty reply and for any parse or range error, so callers
        /// cannot tell these cases apart.
        /// </summary>
        public static async Task<DateTime> LeggiDataUltimaDisponibilita(string Postazioni)
        {
            // The fetch is awaited outside the try, so an exception escaping the fetch path is not
            // converted to the fallback date here.
            var ultimadata = await LeggiDataUltimaDisponibile(Postazioni);

            // Wraps the whole parse, so any exception, including the ArgumentOutOfRangeException
            // from an impossible date, ends in the 1/1/1 fallback.
            try
            { 
                if (ultimadata != "")
                {
                    // The server's explicit "1|1|1" marker is handled before splitting and gives
                    // the same value as the failure paths.
                    if (ultimadata == "1|1|1")
                    {
                        return new DateTime(1, 1, 1);
                    }
                    else
                    {
                        // Each part is parsed only if present, and int.TryParse leaves 0 on bad
                        // text. Example: a reply with only two parts leaves giorno at 0, the
                        // constructor below throws, and the catch returns 1/1/1; a non-numeric
                        // year likewise leaves anno at 0, which is out of range.
                        var time = ultimadata.Split('|');
                        var anno = 0;
                        var mese = 0;
                        var giorno = 0;
                        if (time.Length >= 1)
                        {
                            int.TryParse(time[0], out anno);
                        }
                        if (time.Length >= 2)
                        {
                            int.TryParse(time[1], out mese);
                        }
                        if (time.Length >= 3)
                        {
                            int.TryParse(time[2], out giorno);
                        }
                        // The constructor requires year 1 to 9999, month 1 to 12 and a day valid
                        // for that month; anything else throws and falls into the catch.
                        return new DateTime(anno, mese, giorno);
                    }
                }
                else
                {
                    return new DateTime(1, 1, 1);
                }
            }
            catch (Exception ex)
            {
                return new DateTime(1, 1, 1);
            }
        }

        /// <summary>
        /// Cache-then-network read of the last available date. The key holds both the barber id and
        /// the Postazioni text, so each distinct workstation list has its own cache entry. Returns
        /// "" when nothing usable was obtained.
        /// </summary>
        private static async Task<string> LeggiDataUltimaDisponibile(string Postazioni)
        {
            Analytics.TrackEvent("LeggiDataUltimaDisponibile");

            // Example key: barber 7 with Postazioni "P" gives "LeggiDataUltimaDisponibile|B7|P".
            // Changing how Postazioni is formatted by callers changes the key and bypasses earlier
            // entries.
            var key = "LeggiDataUltimaDisponibile|B" + App.ID_Barbiere.ToString() + "|" + Postazioni;

            var risultato = "";
            // Offline with an entry present, the entry is returned even if it has expired, so
            // stale data is preferred to none. Offline with no entry falls through to the network
            // attempt.
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            // Online, a still-valid entry is returned without a request; an expired or missing one
            // falls through to the network.
            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            // Only WebException, HttpRequestException and TimeoutException trigger retries. There
            // are five retries after waits of 2^n seconds (2, 4, 8, 16 and 32 s), so up to six
            // attempts and 62 s of waiting before the outcome is Failure. ExecuteAndCaptureAsync
            // puts the final handled exception in the result instead of throwing it.
            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiDataUltimaDisponibile2(Postazioni);
                });
            // On Failure, Result is default(string), which is null, so it is mapped to "" for the
            // parser and for the cache check.
            risultato = esito.Result ?? "";
            // Vibration is the only user feedback when the read gave up after all retries.
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            // Only non-empty replies are cached, for 7 days. An empty reply is not stored, so the
            // next call tries the network again.
            if (risultato != "")
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(7));
            }

            return risultato;
        }

        /// <summary>
        /// Sends one POST per retry attempt. Its catch filter excludes WebException,
        /// HttpRequestException and TimeoutException, so those propagate to the policy and are
        /// retried. Any other exception is swallowed, logged and turned into "", which the policy
        /// sees as a successful result. The same split is used by every retried inner method here.
        /// </summary>
        private static async Task<string> LeggiDataUltimaDisponibile2(string Postazioni)
        {
            Analytics.TrackEvent("LeggiDataUltimaDisponibile2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiUltimaDisponibilita";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    // Sends the barber id under "id" and the caller's Postazioni text unchanged
                    // under "postazioni".
                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                        { "postazioni", Postazioni},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            // A swallowed non-network error is reported with analytics and a vibration, then
            // returns "", which the caller treats like an empty reply.
            if (error != null)
            {
                Analytics.TrackEvent("LeggiDataUltimaDisponibile2 | Errore collegamento");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Same parsing as LeggiDataUltimaDisponibilita, for the first available date. Here there
        /// is no outer try: only the DateTime constructor is guarded, and only against
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static async Task<DateTime> LeggiDataPrimaDisponibilita(string Postazioni)
        {
            var primadata = await LeggiDataPrimaDisponibile(Postazioni);
            // An empty reply, from a failed read or from offline with no cache entry, maps
            // straight to the 1/1/1 "no date" value.
            if (primadata != "")
            {
                if (primadata == "1|1|1")
                {
                    return new DateTime(1, 1, 1);
                }
                else
                {
                    // Split on a non-empty string always yields at least one part, so time[0]
                    // always exists; the Length checks matter only for month and day.
                    var time = primadata.Split('|');
                    var anno = 0;
                    var mese = 0;
                    var giorno = 0;
                    if (time.Length >= 1)
                    {
                        int.TryParse(time[0], out anno);
                    }
                    if (time.Length >= 2)
                    {
                        int.TryParse(time[1], out mese);
                    }
                    if (time.Length >= 3)
                    {
                        int.TryParse(time[2], out giorno);
                    }
                    // Example: a reply with month 13 or day 0 makes the constructor throw
                    // ArgumentOutOfRangeException, and the catch returns 1/1/1 instead of letting
                    // it reach the caller.
                    try
                    {
                        return new DateTime(anno, mese, giorno);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return new DateTime(1, 1, 1);
                    }
                }
            }
            else
            {
                return new DateTime(1, 1, 1);
            }
        }

        /// <summary>
        /// Same cache and retry path as LeggiDataUltimaDisponibile, with its own key prefix, a
        /// 30-day expiry and caching that depends on the policy outcome rather than on the text.
        /// </summary>
        private static async Task<string> LeggiDataPrimaDisponibile(string Postazioni)
        {
            Analytics.TrackEvent("LeggiDataPrimaDisponibile");

            // The key includes the Postazioni text, so each workstation list is cached separately,
            // e.g. "LeggiDataPrimaDisponibile|B7|P".
            var key = "LeggiDataPrimaDisponibile|B" + App.ID_Barbiere.ToString() + "|" + Postazioni;

            var risultato = "";
            // Offline, an existing entry is returned whether or not it has expired.
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiDataPrimaDisponibile2(Postazioni);
                });
            // A Failure outcome leaves Result null; ?? turns it into "", which
            // LeggiDataPrimaDisponibilita maps to 1/1/1.
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            // A Successful outcome includes the "" returned by the inner method after a swallowed
            // non-network error, so an empty string can be stored and served for 30 days.
            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(30));

            return risultato;
        }

        /// <summary>
        /// Single attempt against the first-availability endpoint, with the same exception split as
        /// LeggiDataUltimaDisponibile2: network exceptions go to the retry policy, and others
        /// become "".
        /// </summary>
        private static async Task<string> LeggiDataPrimaDisponibile2(string Postazioni)
        {
            Analytics.TrackEvent("LeggiDataPrimaDisponibile2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiPrimaDisponibilita";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    // Request body example: barber 7 with Postazioni "P" serializes to
                    // {"id":"7","postazioni":"P"}.
                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                        { "postazioni", Postazioni},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiDataPrimaDisponibile2 | Errore collegamento");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Splits a "instagram|facebook" reply into two Settings values. Example: "a|b" sets
        /// Instagram to "a" and Facebook to "b"; "a" alone sets only Instagram and leaves Facebook
        /// as it was; parts after the second are ignored.
        /// </summary>
        public static async Task LeggiSocialBarbiere()
        {
            var Social = await LeggiSocialB();

            // An empty reply, from a failed read or from offline with no cache entry, leaves both
            // settings unchanged.
            if (Social != "")
            {
                var social = Social.Split('|');
                // Split on a non-empty string yields at least one element, so this branch always
                // runs once past the empty check; the Length check on 2 is the one that can fail.
                if (social.Length >= 1)
                {
                    Settings.Instagram = social[0];
                }
                if (social.Length >=2)
                {
                    Settings.Facebook = social[1];
                }
            }
        }

        /// <summary>
        /// Cached read of the social links. The key holds only the barber id, entries live 30 days,
        /// and the value is stored whenever the policy reports success, including a "" from a
        /// swallowed error.
        /// </summary>
        private static async Task<string> LeggiSocialB()
        {
            Analytics.TrackEvent("LeggiSocialB");

            var key = "LeggiSocialB|"+App.ID_Barbiere.ToString();

            var risultato = "";
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            // Same policy as the other retried reads: up to six attempts, with waits of 2, 4, 8,
            // 16 and 32 s between them.
            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiSocialB2();
                });
            // On Failure the null Result becomes "", which LeggiSocialBarbiere skips.
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(30));

            return risultato;
        }

        /// <summary>
        /// Single attempt. Returns the raw body unchanged; splitting is done by
        /// LeggiSocialBarbiere.
        /// </summary>
        private static async Task<string> LeggiSocialB2()
        {
            Analytics.TrackEvent("LeggiSocialB2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiSocialBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiSocialB2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Reads up to five "|"-separated boolean flags into Settings, in fixed order: overall,
        /// Igiene, RispettoAppuntamenti, DisponibilitaCortesia, AttenzioneEsigenzeCliente. nn is
        /// the index of the next part, and each block runs only when that part exists, so a shorter
        /// reply leaves the later settings untouched.
        /// </summary>
        public static async Task LeggiRatingBarbiere()
        {
            var Rating = await LeggiRatingB();

            if (Rating != "")
            {
                var rating = Rating.Split('|');
                bool sceltaC = false;
                int nn = 0;
                if(rating.Length > nn)
                {
                    // Boolean.TryParse accepts "true"/"false" in any case and sets sceltaC to
                    // false when the text does not parse. Example: "True|x" sets RatingBarbiere to
                    // true and RatingBarbiereIgiene to false, and leaves the other three
                    // unchanged.
                    Boolean.TryParse(rating[nn], out sceltaC);
                    Settings.RatingBarbiere = sceltaC;
                    nn++;
                }
                if (rating.Length > nn)
                {
                    Boolean.TryParse(rating[nn], out sceltaC);
                    Settings.RatingBarbiereIgiene = sceltaC;
                    nn++;
                }
                if (rating.Length > nn)
                {
                    Boolean.TryParse(rating[nn], out sceltaC);
                    Settings.RatingBarbiereRispettoAppuntamenti = sceltaC;
                    nn++;
                }
                if (rating.Length > nn)
                {
                    Boolean.TryParse(rating[nn], out sceltaC);
                    Settings.RatingBarbiereDisponibilitaCortesia = sceltaC;
                    nn++;
                }
                if (rating.Length > nn)
                {
                    Boolean.TryParse(rating[nn], out sceltaC);
                    Settings.RatingBarbiereAttenzioneEsigenzeCliente = sceltaC;
                    nn++;
                }
            }
        }

        /// <summary>
        /// Cached read of the rating flags, with a 1-day expiry, shorter than the social and date
        /// caches, and stored on any Successful outcome.
        /// </summary>
        private static async Task<string> LeggiRatingB()
        {
            Analytics.TrackEvent("LeggiRatingB");

            var key = "LeggiRatingB|" + App.ID_Barbiere.ToString();

            var risultato = "";
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiRatingB2();
                });
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));

            return risultato;
        }

        /// <summary>
        /// Single attempt; returns the raw "|"-joined text for LeggiRatingBarbiere to parse.
        /// </summary>
        private static async Task<string> LeggiRatingB2()
        {
            Analytics.TrackEvent("LeggiRatingB2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiRatingBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiRatingB2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Thin wrapper. The barber id comes from the caller rather than from App.ID_Barbiere, and
        /// it is used both in the cache key and in the request.
        /// </summary>
        public static async Task<bool> LeggiEcommerceBarbiere(int _id_barbiere)
        {
            return await LeggiEcommerceB(_id_barbiere);
        }

        /// <summary>
        /// Cached boolean read. Offline or still-fresh entries are returned directly; otherwise the
        /// retried result is cached for one day, unless letturaFallita marks the read as failed.
        /// </summary>
        private static async Task<bool> LeggiEcommerceB(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiEcommerceB");

            // Example key: id 7 gives "Ecommerce|7", so each barber id has its own entry.
            var key = "Ecommerce|" + _id_barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiEcommerceB2(_id_barbiere);
                });
            // On Failure, Result is default(bool), which is false, so a failed read looks like
            // "disabled" to the caller.
            risultato = esito.Result;
            // Setting the flag here covers the case where every attempt threw a network exception,
            // so the inner method never reached its own error branch.
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            // The inner method cleared the flag at the start of the last attempt, so only an error
            // in that attempt, or the policy failure above, keeps the value out of the cache.
            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears letturaFallita first, so a failure left over from an earlier call does not block
        /// caching of this one.
        /// </summary>
        private static async Task<bool> LeggiEcommerceB2(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiEcommerceB2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiEcommerceBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", _id_barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    // The body is read as text and mapped to a bool below; a new HttpClient is
                    // used for each attempt.
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiEcommerceB2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                // Accepted spellings: "0" or "false" give false, and "1" or "true" give true,
                // compared after ToLower so "TRUE" also counts. Anything else, including an empty
                // body or text with quotes or spaces around it, gives false.
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks whether a phone number is confirmed. There is no cache, so every call goes to the
        /// network under the retry policy.
        /// </summary>
        public static async Task<bool> LeggiNCellulareConfermato(string ncellulare)
        {
            return await LeggiNCellulareConfermato1(ncellulare);
        }

        private static async Task<bool> LeggiNCellulareConfermato1(string ncellulare)
        {
            Analytics.TrackEvent("LeggiNCellulareConfermato1");

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiNCellulareConfermato2(ncellulare);
                });
            // On Failure, Result is default(bool), so a network failure after all retries returns
            // the same false as "not confirmed".
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            return esito.Result;
        }

        private static async Task<bool> LeggiNCellulareConfermato2(string ncellulare)
        {
            Analytics.TrackEvent("LeggiNCellulareConfermato2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiNCellulareConfermato";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    // The number is sent exactly as passed, under "ncellulare"; the request
                    // includes no barber or client id.
                    var json = new Dictionary<string, string>
                    {
                        { "ncellulare", ncellulare},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiNCellulareConfermato2 | KO");
                Vibration.Vibrate();
                return false;
            }
            else
            {
                // Same mapping as the other boolean readers: "0" or "false" give false, "1" or
                // "true" give true (any case), and anything else gives false.
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Cached read of the current client's record, keyed by App.ID_Cliente with a 10-minute
        /// expiry. Returns null when the policy fails, when the inner call swallowed an error, or
        /// when the body deserializes to null.
        /// </summary>
        public static async Task<Cliente> LeggiDatiCliente()
        {
            Analytics.TrackEvent("LeggiDatiCliente");

            var key = "LeggiDatiCliente|" + App.ID_Cliente.ToString();

            // This initial instance is never returned: every path below replaces it with the
            // cached object or with esito.Result.
            var prestazioneDisponibile = new Cliente();
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<Cliente>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<Cliente>(key);
            }

            // Network exceptions are retried up to five times with waits of 2 to 32 s; the
            // captured outcome decides whether the result is cached.
            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiDatiCliente2();
                });
            prestazioneDisponibile = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            // A Successful outcome includes a null returned by the inner method after a swallowed
            // error, and that null is passed to Barrel.Current.Add as well.
            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: prestazioneDisponibile, expireIn: TimeSpan.FromMinutes(10));

            return prestazioneDisponibile;
        }

        /// <summary>
        /// Single attempt for the client record. Deserialization runs after the try block, so an
        /// exception from JsonConvert is not caught by the filter there.
        /// </summary>
        private static async Task<Cliente> LeggiDatiCliente2()
        {
            Exception error = null;
            var risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    // The client id, not the barber id, is sent under "id".
                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Cliente.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiDatiCliente2 | KO");
                Vibration.Vibrate();
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<Cliente>(risultato);
            }
        }

        /// <summary>
        /// Thin wrapper that passes the caller's barber id through to LeggiFEB.
        /// </summary>
        public static async Task<bool> LeggiFEBarbiere(int _id_barbiere)
        {
            return await LeggiFEB(_id_barbiere);
        }

        /// <summary>
        /// Same flow as LeggiEcommerceB, with key "FE|" plus the passed id, a 1-day expiry and
        /// caching gated by letturaFallita. At entry it logs the LeggiEcommerceB event name.
        /// </summary>
        private static async Task<bool> LeggiFEB(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiEcommerceB");

            var key = "FE|" + _id_barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiFEB2(_id_barbiere);
                });
            // On Failure, Result is false and the flag set on the next line keeps that false out
            // of the cache.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears the shared flag, sends one request with the passed id and maps the body with the
        /// same "0"/"false"/"1"/"true" rules as the other boolean readers.
        /// </summary>
        private static async Task<bool> LeggiFEB2(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiFEB2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiFEBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", _id_barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiFEB2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Thin wrapper around the cached photo-workstation-choice flag for App.ID_Barbiere.
        /// </summary>
        public static async Task<bool> LeggiSceltaPostazioneConFotoBarbiere()
        {
            return await LeggiSceltaPostazioneConFoto();
        }

        /// <summary>
        /// Boolean read keyed by App.ID_Barbiere, with a 1-day expiry and caching gated by
        /// letturaFallita. At entry it logs the LeggiEcommerceB event name.
        /// </summary>
        private static async Task<bool> LeggiSceltaPostazioneConFoto()
        {
            Analytics.TrackEvent("LeggiEcommerceB");

            var key = "SceltaPostazioneConFoto|" + App.ID_Barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiSceltaPostazioneConFoto2();
                });
            // A Failure result is false; together with the flag set below, this value is returned
            // but not cached.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears letturaFallita at the start of each attempt, then sets it again only if a
        /// non-network exception is swallowed.
        /// </summary>
        private static async Task<bool> LeggiSceltaPostazioneConFoto2()
        {
            Analytics.TrackEvent("LeggiSceltaPostazioneConFoto2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiSceltaPostazioneConFotoBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiSceltaPostazioneConFoto2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                // Only "0", "1", "false" and "true" (any case) are recognised; every other body,
                // including "", returns false.
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Thin wrapper returning the extra text for local notifications, "" when none could be
        /// read.
        /// </summary>
        public static async Task<string> LeggiTestoAggiuntivoLocalNotification()
        {
            return await LeggiTestoAggiuntivoLocalNotification1();

        }

        /// <summary>
        /// String read with a 1-day cache, stored on any Successful outcome. The returned text is
        /// the raw body, or "" when nothing was obtained.
        /// </summary>
        private static async Task<string> LeggiTestoAggiuntivoLocalNotification1()
        {
            Analytics.TrackEvent("LeggiTestoAggiuntivoLocalNotification1");

            var key = "LeggiTestoAggiuntivoLocalNotification|" + App.ID_Barbiere.ToString();

            var risultato = "";
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiTestoAggiuntivoLocalNotification2();
                });
            // On Failure, the null Result becomes ""; an empty string is only cached when the
            // policy reports success.
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));

            return risultato;
        }

        /// <summary>
        /// Single attempt against the barber's local-notification text endpoint; returns the body
        /// unchanged.
        /// </summary>
        private static async Task<string> LeggiTestoAggiuntivoLocalNotification2()
        {
            Analytics.TrackEvent("LeggiTestoAggiuntivoLocalNotification2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiBarbiereTestoAggiuntivoLocalNotification";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiTestoAggiuntivoLocalNotification2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Requests a storage connection string for the given access type and stores it in
        /// App.StorageConnection. Single attempt with no retry and no cache; it runs only when
        /// NetworkCheck.IsInternet is true.
        /// </summary>
        public static async Task ChiediSAS(string TipoAccesso)
        {
            Analytics.TrackEvent("ChiediSAS");
            if (NetworkCheck.IsInternet())
            {

                Exception error = null;
                var risultato = "";
                try
                {
                    using (var client = new HttpClient())
                    {
                        var baseURL = "https://functions.example/api/ChiediSAS";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                        // Only the access type is sent, under "tipo"; no barber or client id is
                        // included.
                        var json = new Dictionary<string, string>
                {
                    { "tipo", TipoAccesso},
                };
                        var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                        var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                        // Here the body is used only for a 2xx status; any other status gives "",
                        // which the length check below then ignores.
                        risultato = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : "";
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                if (error != null)
                {
                    Analytics.TrackEvent("ChiediSAS | KO");
                }
                else
                {
                    // Replies of two characters or fewer are ignored, so an empty or very short
                    // body keeps the previous App.StorageConnection. Example: a 2-character body
                    // is discarded, while a 3-character one is stored.
                    if (risultato.Length > 2)
                    {
                        App.StorageConnection = risultato;
                    }
                }
            }
        }

        /// <summary>
        /// Thin wrapper around the cached photo-gallery flag for App.ID_Barbiere.
        /// </summary>
        public static async Task<bool> LeggiConGalleriaFotoBarbiere()
        {
            return await LeggiConGalleriaFotoBarbiere1();

        }

        /// <summary>
        /// Boolean read with a 1-day cache gated by letturaFallita; offline it returns an existing
        /// entry even if expired.
        /// </summary>
        private static async Task<bool> LeggiConGalleriaFotoBarbiere1()
        {
            Analytics.TrackEvent("LeggiConGalleriaFotoBarbiere1");

            var key = "ConGalleriaFotoBarbiere|" + App.ID_Barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiConGalleriaFotoBarbiere2();
                });
            // On Failure, Result is false, and letturaFallita, set on the next line, prevents it
            // from being cached.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears letturaFallita, then sends one request and maps the body with the shared
        /// "0"/"false"/"1"/"true" rules.
        /// </summary>
        private static async Task<bool> LeggiConGalleriaFotoBarbiere2()
        {
            Analytics.TrackEvent("LeggiConGalleriaFotoBarbiere2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiConGalleriaFotoBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiConGalleriaFotoBarbiere2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks the server whether the current client, App.ID_Cliente, may book. The call is
        /// retried and never cached.
        /// </summary>
        public static async Task<bool> PossoPrenotare()
        {
            Analytics.TrackEvent("PossoPrenotare");

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await PossoPrenotare2();
                });
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            // default(bool) on Failure means a read that failed after all retries returns false,
            // the same as "cannot book".
            return esito.Result;
        }

        /// <summary>
        /// Single attempt that parses the body with Boolean.TryParse. That accepts only "true" or
        /// "false", in any case and with surrounding whitespace ignored, so "1" gives false here,
        /// unlike the other boolean readers.
        /// </summary>
        private static async Task<bool> PossoPrenotare2()
        {
            var Posso = false;
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/PossoPrenotare";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    // The client id is sent under "id_cliente" rather than "id".
                    var json = new Dictionary<string, string>
                    {
                        { "id_cliente", App.ID_Cliente.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    var risultato = await response.Content.ReadAsStringAsync();
                    // The parse runs inside the try, so a network exception thrown before it
                    // leaves Posso unset and goes to the policy for a retry.
                    Boolean.TryParse(risultato, out Posso);
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("PossoPrenotare | KO");
                Vibration.Vibrate();
                return false;
            }
            else
            {
                return Posso;
            }
        }

        /// <summary>
        /// Reads the slot length in minutes into Settings.NMinutiFasciaOraria. Single attempt with
        /// no cache; every outcome other than success ends in a user alert.
        /// </summary>
        public static async Task LeggiNMinutiFasciaOraria()
        {
            Analytics.TrackEvent("LeggiNMinutiFasciaOraria");

            if (NetworkCheck.IsInternet())
            {
                Exception error = null;
                var nMinutiFasciaOraria = 0;
                try
                {
                    using (var client = new HttpClient())
                    {
                        var baseURL = "https://functions.example/api/LeggiBarbiereNMinutiFasciaOraria";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                        var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                        var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                        var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                        // A non-numeric body leaves nMinutiFasciaOraria at 0, which the check
                        // below treats as invalid.
                        Int32.TryParse(await response.Content.ReadAsStringAsync(), out nMinutiFasciaOraria);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                // Any exception, network ones included, ends here because no retry policy is used;
                // the user is asked to try again.
                if (error != null)
                {
                    Analytics.TrackEvent("LeggiNMinutiFasciaOraria | KO");
                    await Application.Current.MainPage.DisplayAlert("Lettura Informazioni", "Ci sono stati dei problemi con il collegamento, riprova per favore", "OK");
                }
                else
                {
                    // Only strictly positive values are stored. 0 or a negative value keeps the
                    // previous setting, vibrates and shows the invalid-value alert.
                    if (nMinutiFasciaOraria > 0)
                    {
                        Settings.NMinutiFasciaOraria = nMinutiFasciaOraria;
                    }
                    else
                    {
                        Vibration.Vibrate();
                        await Application.Current.MainPage.DisplayAlert("Lettura Minuti Fascia Oraria", "Alcuni valori NON sono validi!", "OK");
                    }

                }
            }
            else
            {
                // Offline is reported to the user with an alert, whereas LeggiNomeBarbiere skips
                // silently when offline.
                await Application.Current.MainPage.DisplayAlert("Internet", "Occorre essere connessi ad internet per poter accedere all'area riservata, abilita i dati o la WiFi per favore", "OK");
            }
        }

        /// <summary>
        /// Thin wrapper around the cached multi-selection flag for App.ID_Barbiere.
        /// </summary>
        public static async Task<bool> LeggiMultiSelezione()
        {
            return await LeggiMultiSelezione1();

        }

        /// <summary>
        /// Boolean read with a 1-day cache; letturaFallita decides whether the fetched value is
        /// stored.
        /// </summary>
        private static async Task<bool> LeggiMultiSelezione1()
        {
            Analytics.TrackEvent("LeggiMultiSelezione1");

            var key = "MultiSelezione|" + App.ID_Barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiMultiSelezione2();
                });
            // A Failure outcome yields false, and the flag set on the next line prevents that
            // false from being cached.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears the shared flag for this attempt, sends one request and maps the body to a bool;
        /// unrecognised text gives false.
        /// </summary>
        private static async Task<bool> LeggiMultiSelezione2()
        {
            Analytics.TrackEvent("LeggiMultiSelezione2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiMultiSelezioneBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiMultiSelezione2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Thin wrapper returning the booking-order text for App.ID_Barbiere.
        /// </summary>
        public static async Task<string> LeggiOrdinePrenotazione()
        {
            return await LeggiOrdinePrenotazione1();
        }

        /// <summary>
        /// Raw string read with a 1-day cache, stored on any Successful outcome, including an empty
        /// string from a swallowed error.
        /// </summary>
        private static async Task<string> LeggiOrdinePrenotazione1()
        {
            Analytics.TrackEvent("LeggiOrdinePrenotazione1");

            var key = "LeggiOrdinePrenotazione|" + App.ID_Barbiere.ToString();

            var risultato = "";
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiOrdinePrenotazione2();
                });
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));

            return risultato;
        }

        /// <summary>
        /// Single attempt; the body is returned unchanged, and its meaning is left to the caller.
        /// </summary>
        private static async Task<string> LeggiOrdinePrenotazione2()
        {
            Analytics.TrackEvent("LeggiOrdinePrenotazione2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiOrdinePrenotazioneBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiOrdinePrenotazione2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Returns only the CodiceFiscale field of the client's billing data, or "" when no data
        /// object is available (a failed read, a swallowed error or a null deserialization).
        /// </summary>
        public static async Task<string> LeggiCodiceFiscale()
        {
            Analytics.TrackEvent("LeggiCodiceFiscale");

            var Dati = await LeggiCodiceFiscale1();
            if (Dati != null)
            {
                return Dati.CodiceFiscale;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Billing data read with key "DatiFatturazione|" plus App.ID_Cliente and a 7-day expiry.
        /// ScriviCodiceFiscale empties the same key, so the read after a write goes to the network.
        /// This path does not vibrate on failure.
        /// </summary>
        private static async Task<ClienteFatturazione> LeggiCodiceFiscale1()
        {
            Analytics.TrackEvent("LeggiFatturazioneElettronicaBarbiere1");

            var key = "DatiFatturazione|" + App.ID_Cliente.ToString();

            var risultato = new ClienteFatturazione();
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ClienteFatturazione>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ClienteFatturazione>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiCodiceFiscale2();
                });
            // On Failure, Result is null, which LeggiCodiceFiscale maps to "".
            risultato = esito.Result;

            // A Successful outcome may carry a null from the inner method, and that null is also
            // passed to Add.
            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(7));

            return risultato;
        }
        /// <summary>
        /// Single attempt. It returns null without vibrating when a non-network exception is
        /// swallowed, and otherwise deserializes the body outside the try block.
        /// </summary>
        private static async Task<ClienteFatturazione> LeggiCodiceFiscale2()
        {
            Analytics.TrackEvent("LeggiFatturazioneElettronicaBarbiere2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiDatiFatturazioneCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Cliente.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiCodiceFiscale2 | KO");
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ClienteFatturazione>(risultato);
            }
        }

        /// <summary>
        /// Posts a new codice fiscale for App.ID_ClienteNeutro in one attempt, without a retry
        /// policy, then clears the cached billing data if no exception occurred.
        /// </summary>
        public static async Task ScriviCodiceFiscale(string CodiceFiscale)
        {
            Analytics.TrackEvent("ScriviCodiceFiscale");

            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/ScriviDatiFatturazioneCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_ClienteNeutro.ToString()},
                        { "codicefiscale", CodiceFiscale},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    // The reply body is read but not used; reaching this point without an
                    // exception is all the code takes as success.
                    var risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Errors are only logged, under a "Prenota" event name; the caller gets no result and
            // no exception.
            if (error != null)
            {
                Analytics.TrackEvent("Prenota | ScriviDati | KO");
            }
            else
            {
                // The key is rebuilt exactly as LeggiCodiceFiscale1 builds it, from
                // App.ID_Cliente, so the entry it removes is the one that read would return.
                var key = "DatiFatturazione|" + App.ID_Cliente.ToString();

                // Once the entry is removed, the next LeggiCodiceFiscale call finds nothing in
                // either cache check and fetches the new value.
                Barrel.Current.Empty(key);
            }

        }

        /// <summary>
        /// Thin wrapper around the cached custom-app flag for App.ID_Barbiere.
        /// </summary>
        public static async Task<bool> LeggiAppPersonalizzata()
        {
            return await LeggiAppPersonalizzata1();
        }

        /// <summary>
        /// Boolean read with a 7-day cache, longer than the other flag readers, gated by
        /// letturaFallita.
        /// </summary>
        private static async Task<bool> LeggiAppPersonalizzata1()
        {
            Analytics.TrackEvent("LeggiAppPersonalizzata");

            var key = "LeggiAppPersonalizzata|" + App.ID_Barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiAppPersonalizzata2();
                });
            // A Failure result is false and, with letturaFallita set on the next line, is returned
            // but not stored.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(7));
            }

            return risultato;
        }

        /// <summary>
        /// Clears letturaFallita, sends one request and maps the body to a bool with the shared
        /// spelling rules.
        /// </summary>
        private static async Task<bool> LeggiAppPersonalizzata2()
        {
            Analytics.TrackEvent("LeggiAppPersonalizzata2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiAppPersonalizzata";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiAppPersonalizzata2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the barber's board text, retried and never cached, so each call needs the network.
        /// A null Result from a failed policy becomes "".
        /// </summary>
        public static async Task<string> LeggiBacheca()
        {
            Analytics.TrackEvent("LeggiBacheca");

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiBacheca2();
                });
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            return esito.Result ?? "";
        }

        /// <summary>
        /// Single attempt; returns the body unchanged, or "" when a non-network exception was
        /// swallowed.
        /// </summary>
        private static async Task<string> LeggiBacheca2()
        {
            Analytics.TrackEvent("LeggiBacheca2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiBacheca";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiBacheca2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Returns the id of the client's latest message as an int. It gives 0 on failure or on an
        /// unparsable reply, since default(int) and a failed TryParse both give 0.
        /// </summary>
        public static async Task<int> LeggiUltimoIDNotifica()
        {
            Analytics.TrackEvent("LeggiUltimoIDNotifica");

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiUltimoIDNotifica2();
                });
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            return esito.Result;
        }

        /// <summary>
        /// Single attempt keyed by App.ID_Cliente. Callers cannot tell a real id of 0 from a
        /// failure.
        /// </summary>
        private static async Task<int> LeggiUltimoIDNotifica2()
        {
            Analytics.TrackEvent("LeggiUltimoIDNotifica2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiIDUltimoMessaggio";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Cliente.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiUltimoIDNotifica2 | KO");
                Vibration.Vibrate();
                return 0;
            }
            else
            {
                // Example: "42" gives 42, while "" or "abc" gives 0.
                Int32.TryParse(risultato, out var newid);
                return newid;
            }
        }

        /// <summary>
        /// Cached string read of the barber GUID with a 30-day expiry. On policy failure it shows
        /// an alert as well as vibrating.
        /// </summary>
        public static async Task<string> LeggiGUIDBarbiere()
        {
            Analytics.TrackEvent("LeggiGUIDBarbiere");

            var key = "LeggiGUIDBarbiere|" + App.ID_Barbiere.ToString();

            var risultato = "";
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiGUIDBarbiere2();
                });
            risultato = esito.Result ?? "";
            // This alert covers network exceptions that outlasted all retries; the one in
            // LeggiGUIDBarbiere2 covers a swallowed non-network error, so only one of them fires
            // for a given failure.
            if (esito.Outcome == OutcomeType.Failure) { Vibration.Vibrate(); await Application.Current.MainPage.DisplayAlert("Lettura Dati GUID B", "Ci sono stati dei problemi nella lettura dati", "OK"); }

            // A Successful outcome is cached for 30 days, including the "0" that
            // LeggiGUIDBarbiere2 returns for non-positive ids and a "" from a swallowed error.
            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(30));

            return risultato;
        }

        /// <summary>
        /// For barber ids of 0 or less it skips the request and returns "0"; the outer method then
        /// stores that "0" under the key for that id.
        /// </summary>
        private static async Task<string> LeggiGUIDBarbiere2()
        {
            Analytics.TrackEvent("LeggiGUIDBarbiere2");

            var risultato = "";
            Exception error = null;

            if (App.ID_Barbiere > 0)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        var baseURL = "https://functions.example/api/LeggiGUIDBarbiere";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                        var json = new Dictionary<string, string>
                        {
                            { "id", App.ID_Barbiere.ToString()},
                        };
                        var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                        var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                        risultato = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
                {
                    error = ex;
                }

                if (error != null)
                {
                    Analytics.TrackEvent("LeggiGUIDBarbiere2 | KO");
                    Vibration.Vibrate();
                    await Application.Current.MainPage.DisplayAlert("Lettura Dati GUID B", "Ci sono stati dei problemi nella lettura dati", "OK");
                    // After the alert, "" is returned, which the policy counts as success and the
                    // outer method caches.
                    return "";
                }
                else
                {
                    return risultato;
                }
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Builds the workstation list from JSON with a 30-day cache. Caching depends on the list
        /// being non-null rather than on the outcome, so a null from a failure or a swallowed error
        /// is never stored.
        /// </summary>
        public static async Task<ObservableCollection<Postazione>> CreaListaPostazioni()
        {
            Analytics.TrackEvent("CreaListaPostazioni");

            var key = "ListaPostazioni|" + App.ID_Barbiere.ToString();

            var elenco = new ObservableCollection<Postazione>();
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<Postazione>>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<Postazione>>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await CreaListaPostazioni2();
                });
            // On Failure, Result is null, and the caller receives null along with the alert on the
            // next line.
            elenco = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { Vibration.Vibrate(); await Application.Current.MainPage.DisplayAlert("Elenco", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK"); }

            // A non-null list is cached even when it is empty, e.g. when the body is the JSON
            // "[]".
            if (elenco != null)
            {
                Barrel.Current.Add(key, data: elenco, expireIn: TimeSpan.FromDays(30));
            }

            return elenco;
        }

        /// <summary>
        /// Single attempt. On a swallowed error it vibrates, shows its own alert and returns null;
        /// otherwise it deserializes the body outside the try.
        /// </summary>
        private static async Task<ObservableCollection<Postazione>> CreaListaPostazioni2()
        {
            Analytics.TrackEvent("CreaListaPostazioni2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/ListaPostazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("CreaListaPostazioni2 | KO");
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert("Elenco", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<Postazione>>(risultato);
            }
        }

        /// <summary>
        /// Retried, uncached read of the password for App.ID_ClienteNeutro. Returns "" on any
        /// failure, since the null Result is mapped by ??.
        /// </summary>
        public static async Task<string> LeggiPassword()
        {
            Analytics.TrackEvent("LeggiPassword");

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiPassword2();
                });
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            return esito.Result ?? "";
        }

        /// <summary>
        /// Single attempt; the client id sent is ID_ClienteNeutro, not ID_Cliente, and the body is
        /// returned as is.
        /// </summary>
        private static async Task<string> LeggiPassword2()
        {
            Analytics.TrackEvent("LeggiPassword2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiPasswordCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_ClienteNeutro.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiPassword2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Reads an integer for the barber, retried and uncached. Failures and unparsable replies
        /// both give 0.
        /// </summary>
        public static async Task<int> LeggiBarbiereTimerPrenotazione()
        {
            Analytics.TrackEvent("LeggiUltimoIDNotifica");

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiBarbiereTimerPrenotazione2();
                });
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            return esito.Result;
        }

        /// <summary>
        /// Single attempt; the body is parsed as a whole number after the try, so a value like
        /// "15.5" gives 0.
        /// </summary>
        private static async Task<int> LeggiBarbiereTimerPrenotazione2()
        {
            Analytics.TrackEvent("LeggiUltimoIDNotifica2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiBarbiereTimerPrenotazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiUltimoIDNotifica2 | KO");
                Vibration.Vibrate();
                return 0;
            }
            else
            {
                // Example: "15" gives 15, while "" or "15.5" gives 0, the same value as the error
                // branch.
                Int32.TryParse(risultato, out var newid);
                return newid;
            }
        }

        /// <summary>
        /// Thin wrapper that passes the caller's barber id through to LeggiPayPalB.
        /// </summary>
        public static async Task<bool> LeggiPayPalBarbiere(int _id_barbiere)
        {
            return await LeggiPayPalB(_id_barbiere);
        }

        /// <summary>
        /// Boolean read with key "PayPal|" plus the passed id and a 1-day expiry; letturaFallita
        /// decides whether the value is cached.
        /// </summary>
        private static async Task<bool> LeggiPayPalB(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiPayPalB");

            var key = "PayPal|" + _id_barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiPayPalB2(_id_barbiere);
                });
            // On Failure, Result is false; the flag set on the next line keeps that false out of
            // the cache.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears the shared flag, posts the passed id and maps the body with the shared
        /// "0"/"false"/"1"/"true" rules.
        /// </summary>
        private static async Task<bool> LeggiPayPalB2(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiPayPalB2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiPayPalBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", _id_barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiPayPalB2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Thin wrapper that passes the caller's barber id through to LeggiRitiroInNegozioB.
        /// </summary>
        public static async Task<bool> LeggiRitiroInNegozioBarbiere(int _id_barbiere)
        {
            return await LeggiRitiroInNegozioB(_id_barbiere);
        }

        /// <summary>
        /// Boolean read with key "RitiroInNegozio|" plus the passed id and a 1-day expiry, gated by
        /// letturaFallita like the other flag readers.
        /// </summary>
        private static async Task<bool> LeggiRitiroInNegozioB(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiRitiroInNegozioB");

            var key = "RitiroInNegozio|" + _id_barbiere.ToString();

            var risultato = false;
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<bool>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiRitiroInNegozioB2(_id_barbiere);
                });
            // A Failure outcome returns false, and letturaFallita, set on the next line, prevents
            // it from being cached.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { letturaFallita = true; Vibration.Vibrate(); }

            if (!letturaFallita)
            {
                Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }

        /// <summary>
        /// Clears letturaFallita for this attempt, sends the passed id and maps the body to a bool;
        /// unrecognised text gives false.
        /// </summary>
        private static async Task<bool> LeggiRitiroInNegozioB2(int _id_barbiere)
        {
            Analytics.TrackEvent("LeggiRitiroInNegozioB2");
            letturaFallita = false;

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiRitiroInNegozioBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", _id_barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiRitiroInNegozioB2 | KO");
                letturaFallita = true;
                Vibration.Vibrate();
                return false;
            }
            else
            {
                if (risultato == "0" || risultato.ToLower() == "false")
                {
                    return false;
                }
                else if (risultato == "1" || risultato.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Cached list of service groups for the given barber id, with a 1-day expiry. The
        /// policy-failure path shows an alert and returns null.
        /// </summary>
        public static async Task<ObservableCollection<GruppoPrestazione>> LeggiGruppiPrestazioni(int id_barbiere)
        {
            Analytics.TrackEvent("GestioneGruppiPrestazioni | LeggiGruppiPrestazioni"); 
            
            // The key uses the parameter, not App.ID_Barbiere, so groups for different barbers are
            // cached separately, e.g. "ListaGruppiPrestazioni|7".
            var key = "ListaGruppiPrestazioni|" + id_barbiere.ToString();

            var elenco = new ObservableCollection<GruppoPrestazione>();
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<GruppoPrestazione>>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<GruppoPrestazione>>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiGruppiPrestazioni2(id_barbiere);
                });
            elenco = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) { Vibration.Vibrate(); await Application.Current.MainPage.DisplayAlert("Elenco", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK"); }

            // Only a Successful outcome is cached, which includes a null from the inner method's
            // swallowed-error path.
            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: elenco, expireIn: TimeSpan.FromDays(1));

            return elenco;
        }

        /// <summary>
        /// Single attempt that sends the id under "id_barbiere" rather than "id". On a swallowed
        /// error it alerts and returns null.
        /// </summary>
        private static async Task<ObservableCollection<GruppoPrestazione>> LeggiGruppiPrestazioni2(int id_barbiere)
        {
            Analytics.TrackEvent("LeggiGruppiPrestazioni2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/ListaGruppiPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id_barbiere", id_barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiGruppiPrestazioni2 | KO");
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert("Elenco", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<GruppoPrestazione>>(risultato);
            }
        }

        /// <summary>
        /// Thin wrapper asking for an article suggested from the list of services passed by the
        /// caller.
        /// </summary>
        public static async Task<Articolo> LeggiArticoloSuggerito(string _elencoprestazioni)
        {
            return await LeggiArticoloSuggerito1(_elencoprestazioni);
        }

        /// <summary>
        /// There is no cache, since the answer depends on the caller's list. The initial Articolo
        /// is always overwritten, so a Failure returns null rather than an empty article.
        /// </summary>
        private static async Task<Articolo> LeggiArticoloSuggerito1(string _elencoprestazioni)
        {
            Analytics.TrackEvent("LeggiArticoloSuggerito1");

            Articolo risultato = new Articolo();

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiArticoloSuggerito2(_elencoprestazioni);
                });
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            return risultato;
        }

        /// <summary>
        /// Single attempt that sends the service list under "listaprestazioni"; it logs under the
        /// RitiroInNegozio event names.
        /// </summary>
        private static async Task<Articolo> LeggiArticoloSuggerito2(string _elencoprestazioni)
        {
            Analytics.TrackEvent("LeggiRitiroInNegozioB2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/SuggerisciArticoloDopoPrenotazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "listaprestazioni", _elencoprestazioni},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiRitiroInNegozioB2 | KO");
                Vibration.Vibrate();
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<Articolo>(risultato);
            }
        }

        /// <summary>
        /// Public cached read of the barber settings object, with a 10-minute expiry, stored on any
        /// Successful outcome.
        /// </summary>
        public static async Task<BarbiereImpostazioni> LeggiDatiEcommerceBarbiere1()
        {
            Analytics.TrackEvent("Carrello | LeggiDatiEcommerceBarbiere1");

            // For ids of 0 or less the key stays "BarbiereImpostazioni|" with no id, so all such
            // calls share one entry; the request still sends App.ID_Barbiere as it is.
            var key = "BarbiereImpostazioni|";
            if(App.ID_Barbiere>0)
            {
                key += App.ID_Barbiere.ToString();
            }    

            var risultato = new BarbiereImpostazioni();

            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<BarbiereImpostazioni>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<BarbiereImpostazioni>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiDatiEcommerceBarbiere2();
                });
            // On Failure, Result is null, and the caller gets null with only a vibration as
            // feedback.
            risultato = esito.Result;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromMinutes(10));

            return risultato;
        }

        /// <summary>
        /// Single attempt for the barber settings. It returns null on a swallowed error, and
        /// otherwise deserializes outside the try.
        /// </summary>
        private static async Task<BarbiereImpostazioni> LeggiDatiEcommerceBarbiere2()
        {
            Exception error = null;
            var risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiBarbiereImpostazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiDatiEcommerceBarbiere1 | KO");
                Vibration.Vibrate();
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<BarbiereImpostazioni>(risultato);
            }
        }

        /// <summary>
        /// Thin wrapper returning the barber's PayPal business text, or "" when none could be read.
        /// </summary>
        public static async Task<string> LeggiPayPalBusinessBarbiere()
        {
            return await LeggiPayPalBusinessBarbiere1();

        }

        /// <summary>
        /// String read with a 1-day cache keyed by App.ID_Barbiere. At entry it logs the
        /// LeggiSocialB event name.
        /// </summary>
        private static async Task<string> LeggiPayPalBusinessBarbiere1()
        {
            Analytics.TrackEvent("LeggiSocialB");

            var key = "PayPalBusinessBarbiere|" + App.ID_Barbiere.ToString();

            var risultato = "";
            if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () =>
                {
                    return await LeggiPayPalBusinessBarbiere2();
                });
            // On Failure, the null Result becomes ""; a Successful outcome, even with "", is
            // cached on the next lines.
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key, data: risultato, expireIn: TimeSpan.FromDays(1));

            return risultato;
        }

        /// <summary>
        /// Single attempt; the body is returned unchanged, and "" means a swallowed non-network
        /// error.
        /// </summary>
        private static async Task<string> LeggiPayPalBusinessBarbiere2()
        {
            Analytics.TrackEvent("LeggiPayPalBusinessBarbiere2");

            var risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    var baseURL = "https://functions.example/api/LeggiPayPalBusinessBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var json = new Dictionary<string, string>
                    {
                        { "id", App.ID_Barbiere.ToString()},
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(baseURL)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("LeggiPayPalBusinessBarbiere2 | KO");
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }
        }
    }
}
