/*
 * Carries a launcher version string as the server sends it; LauncherUpdater deserializes JSON into
 * it through the constructor and reads Value.
 */
using System;
using System.Linq;

namespace NovaUpdater.Model {
    public class Version {

        #region synchronized models + models from other updaters

        public string Value { get; }

        public Version(string value) {
            this.Value = value;
        }

        #endregion
    }
}
