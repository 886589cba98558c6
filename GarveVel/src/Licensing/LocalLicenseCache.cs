using System;

namespace GarveVel.Licensing
{
    /// <summary>
    /// A mutable record persisted by LicenseCacheStore; string fields default to empty, never null,
    /// so a newly created cache reads as not activated.
    /// </summary>
    public class LocalLicenseCache
    {
        private string providerId = string.Empty;

        private string licenseKey = string.Empty;

        private string instanceId = string.Empty;

        private string token = string.Empty;

        /// <summary>
        /// Defaults to DateTime.MinValue until the first successful check, which leaves it out of
        /// the rollback maximum.
        /// </summary>
        private DateTime lastSeenAtUtc;

        /// <summary>
        /// Store identifier of the provider that issued this cached license.
        /// </summary>
        public string ProviderId
        {
            get
            {
                return this.providerId;
            }
            set
            {
                this.providerId = value;
            }
        }

        /// <summary>
        /// License key the user entered.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return this.licenseKey;
            }
            set
            {
                this.licenseKey = value;
            }
        }

        /// <summary>
        /// Activation instance id returned by the licensing server.
        /// </summary>
        public string InstanceId
        {
            get
            {
                return this.instanceId;
            }
            set
            {
                this.instanceId = value;
            }
        }

        /// <summary>
        /// Most recently issued signed license token.
        /// </summary>
        public string Token
        {
            get
            {
                return this.token;
            }
            set
            {
                this.token = value;
            }
        }

        /// <summary>
        /// Most recent time an online license check succeeded, in UTC. Drives
        /// the offline grace period when the server becomes unreachable.
        /// </summary>
        public DateTime LastSeenAtUtc
        {
            get
            {
                return this.lastSeenAtUtc;
            }
            set
            {
                this.lastSeenAtUtc = value;
            }
        }
    }
}
