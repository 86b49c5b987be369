/*
 * Issues tokens that grant access to named items for a fixed time span and checks them later.
 * Authorize creates or extends a token entry in one shared dictionary, IsAuthorized looks the
 * token up and tests item membership and expiry, and both queue a thread-pool sweep that drops
 * expired entries once the expiration interval has passed. Every dictionary access runs inside a
 * LockTimer scope over that dictionary. Subclasses can add a step before authorization or skip the
 * checks entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace IxroTia.Utilites
{
    public class AuthorizerBase
    {
        protected AuthorizerBase(string authenticationItemName, TimeSpan expirationTime)
        {
            AuthTypeName = authenticationItemName;
            Expiration = expirationTime;
            // The first expiry sweep is not due until one full expiration interval after
            // construction.
            _nextExpireTime = CalculateNextExpireTime();
        }

        /// <summary>
        /// Returns the token that now covers itemName. A null token gets a fresh unique one, an
        /// unknown token is stored as given with a new expiry, and a known token gains the item but
        /// keeps the expiry it got when first created.
        /// </summary>
        public string Authorize(string itemName, string token = null)
        {
            try
            {
                using (new LockTimer("AuthorizerBase.Authorize#authorizations", _authorizations))
                {
                    PreAuthorize();

                    // New authorization.
                    if (token == null)
                    {
                        // Get a new token.
                        do
                        {
                            // Four random values of at least 1000, each in base 36, are joined;
                            // the loop redraws in the rare case the result is already in use.
                            token = MathUtil.ToBase36(NextTokenValue()) + MathUtil.ToBase36(NextTokenValue()) +
                                    MathUtil.ToBase36(NextTokenValue()) + MathUtil.ToBase36(NextTokenValue());
                        } while (_authorizations.ContainsKey(token));

                        _authorizations.Add(token, new Authorization(itemName, token, Expiration));
                    }
                    else if (!_authorizations.ContainsKey(token))
                    {
                        _authorizations.Add(token, new Authorization(itemName, token, Expiration));
                    }

                    // Refresh exiting authorization.
                    else
                    {
                        _authorizations[token].Add(itemName);
                    }

                    Log.Debug(this, "Caching authorization token {0} for {2} {1}", token, itemName, AuthTypeName);
                    return token;
                }
            }
            finally
            {
                // Runs even if the body throws, so every call can trigger the sweep; the sweep
                // itself returns early until it is due.
                ThreadPool.QueueUserWorkItem(CheckForExpiredAuthorizations);                
            }
        }

        protected virtual void PreAuthorize()
        {}

        /// <summary>
        /// Item membership is tested before expiry, so an expired token presented for a different
        /// item is logged as unauthorized rather than expired. Expired entries can still be present
        /// until the next sweep, hence the explicit Expired check.
        /// </summary>
        public bool IsAuthorized(string itemName, string token)
        {
            try
            {
                // An override returning true grants access without touching the token table.
                if (BypassAuthentication())
                {
                    Log.Debug(this, "Bypassing {0} authorization for {1}", AuthTypeName, itemName);
                    return true;
                }

                using (new LockTimer("AuthorizerBase.IsAuthorized#authorizations", _authorizations))
                {
                    Authorization auth;
                    if (_authorizations.TryGetValue(token, out auth))
                    {
                        if (auth.IsAuthorized(itemName))
                        {
                            if (!auth.Expired)
                            {
                                Log.Debug(this, "Authorizing access to {2} {0} using token {1}", itemName, token, AuthTypeName);
                                return true;
                            }

                            Log.Warn(this, "Expired access to {3} {0} using token {1} which expired at {2}", auth.ItemNames, token, auth.ExpireTime.ToString("yyyy-MM-dd HH:mm:ss.ffff"), AuthTypeName);
                            return false;
                        }

                        Log.Warn(this, "Unauthorized access to {3} {0} using token {1} which is for stream {2}", itemName, token, auth.ItemNames, AuthTypeName);
                        return false;
                    }

                    Log.Warn(this, "Unauthorized access to {2} {0} using unrecognized token '{1}'", itemName, token, AuthTypeName);
                    return false;
                }
            }
            finally
            {
                ThreadPool.QueueUserWorkItem(CheckForExpiredAuthorizations);
            }
        }

        protected virtual bool BypassAuthentication()
        {
            return false;
        }

        private DateTime CalculateNextExpireTime()
        {
            return DateTime.Now.Add(Expiration);
        }

        /// <summary>
        /// Masking the sign bit gives 0 to int.MaxValue from four cryptographic random bytes;
        /// values under 1000 are redrawn, so each result lies in 1000..int.MaxValue.
        /// </summary>
        private static int NextTokenValue()
        {
            var bytes = new byte[4];
            int value;
            do
            {
                TokenRandom.GetBytes(bytes);
                value = BitConverter.ToInt32(bytes, 0) & int.MaxValue;
            } while (value < 1000);
            return value;
        }

        private static readonly RandomNumberGenerator TokenRandom = RandomNumberGenerator.Create();

        private string AuthTypeName { get; set; }
        private TimeSpan Expiration { get; set; }

        private void CheckForExpiredAuthorizations(object state)
        {
            try
            {
                // _nextExpireTime is read and moved forward before the lock is taken; with a 10
                // minute expiration the sweep body runs about once per ten minutes however many
                // calls queue it.
                if (DateTime.Now < _nextExpireTime)
                    return;

                _nextExpireTime = CalculateNextExpireTime();

                using (new LockTimer("AuthorizerBase.CheckForExpiredAuthorizations#authorizations#authorizations", _authorizations))
                {
                    // Expired tokens are collected first and removed afterwards because removing
                    // from a Dictionary while enumerating its Values throws
                    // InvalidOperationException.
                    List<string> tokenList = null;
                    foreach (var auth in _authorizations.Values)
                    {
                        if (auth.Expired)
                        {
                            if (tokenList == null)
                                tokenList = new List<string>();

                            tokenList.Add(auth.Token);
                        }
                    }

                    if (tokenList != null)
                    {
                        foreach (var expiredToken in tokenList)
                        {
                            Log.Debug(this, "Expiring authorization token " + expiredToken);
                            _authorizations.Remove(expiredToken);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(this, string.Format("An erroc occurred expiring {0} authorizations.", AuthTypeName), e);
            }
        }

        private readonly Dictionary<string, Authorization> _authorizations = new Dictionary<string, Authorization>();

        private DateTime _nextExpireTime;

        /// <summary>
        /// One token's grant: a set of item names, all sharing the single expiry fixed at
        /// construction.
        /// </summary>
        private class Authorization
        {
            public Authorization(string itemName, string token, TimeSpan expirationTime)
            {
                _itemNames = new HashSet<string>();
                _itemNames.Add(itemName);
                _token = token;
                _expireTime = DateTime.Now.Add(expirationTime);
            }

            public void Add(string itemName)
            {
                _itemNames.Add(itemName);
            }

            public bool IsAuthorized(string itemName)
            {
                return _itemNames.Contains(itemName);
            }

            public string ItemNames { get { return ListUtil.ToList(_itemNames.ToList()); } }
            public string Token { get { return _token; } }
            public DateTime ExpireTime { get { return _expireTime; } }

            /// <summary>
            /// At exactly ExpireTime the grant already counts as expired.
            /// </summary>
            public bool Expired { get { return DateTime.Now >= ExpireTime; } }

            private readonly HashSet<string> _itemNames;
            private readonly string _token;
            private readonly DateTime _expireTime;
        }
    }
}
