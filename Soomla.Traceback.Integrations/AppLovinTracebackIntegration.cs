/*
 * Describes the AppLovin integration to the traceback base class by overriding its hooks with
 * fixed values: a lowercase key, a display name, a version, and native library paths. The private
 * constructor leaves the lazily created singleton as the only way to get an instance.
 */
using Soomla.Traceback;

namespace Soomla.Traceback.Integrations
{
	public class AppLovinTracebackIntegration : NativeTracebackIntegration {
		private const string TAG = "SoomlaTraceback AppLovinIntegration";

		private AppLovinTracebackIntegration() {
		}

		private static AppLovinTracebackIntegration instance = null;
		/// <summary>
		/// Builds the instance on the first read and returns that same object on every later read.
		/// </summary>
		private static AppLovinTracebackIntegration Instance {
			get {
				if (instance == null) {
					instance = new AppLovinTracebackIntegration();
				}
				return instance;
			}
		}

		public override string GetIntegrationName() {
			return "applovin";
		}
		
		public override string GetIntegrationDisplayName() {
			return "AppLovin";
		}

		public override string GetIntegrationVersion() {
            return "4.1.3";
		}

		public override string[] GetDependencies() {
			// One relative path per platform, the iOS static library first and then the Android
			// jar.
			return new string[] {
				"Plugins/iOS/SoomlaTraceback/libAppLovinTracebackIntegration.a",
                "Plugins/Android/SoomlaTraceback/libs/AppLovinTracebackIntegration.jar"
			};
		}

		public override string GetiOSClassName() {
			return "";
		}

		public override string GetAndroidClassName() {
			return "";
		}

	}
}
