/*
 * Wraps the licensing library for the windows: each public method builds a fresh LicensingLibrary,
 * checks or registers the license, and clears ApplicationSettings.IsTrialMode when a licensed user
 * is found. Trial mode is never turned back on here.
 */
using System;
using System.Windows;
using KellermanSoftware.Licensing;
using KellermanSoftware.NUnitTestGenerator.Properties;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator
{
   /// <summary>
   /// Centralized work with license
   /// </summary>
   static class LicenseManager
   {
      /// <summary>
      /// Registers the user
      /// </summary>
      public static void Register(Window parentWindow)
      {
         // IsTrialMode changes only when the dialog returns true; a cancel leaves it as it was.
         var registrationWindow = new RegistrationWindow(CreateLicensingLibrary()) {Owner = parentWindow};
         bool? dialogResult = registrationWindow.ShowDialog();
         if (dialogResult == true)
         {
            ApplicationSettings.Instance.IsTrialMode = false;
         }
      }
      
      /// <summary>
      /// Check the license for validity
      /// </summary>
      public static void CheckLicense(Window parentWindow)
      {
         var licensingLibrary = CreateLicensingLibrary();
         // The result is ignored here; LicensedUser is read after the call.
         licensingLibrary.CheckLicense();

         if (licensingLibrary.LicensedUser)
         {
            ApplicationSettings.Instance.IsTrialMode = false;
            return;
         }

         // Users without a license always see the modal nag window before the second check.
         var nagWindow = new NagWindow(licensingLibrary, Resources.WebSite) {Owner = parentWindow};
         nagWindow.ShowDialog();

         // A failed second check requests application shutdown, but the method still goes on to
         // the LicensedUser check.
         if (!licensingLibrary.CheckLicense())
         {
            Application.Current.Shutdown();
         }

         if (licensingLibrary.LicensedUser)
         {
            ApplicationSettings.Instance.IsTrialMode = false;
         }
      }

      /// <summary>
      /// Provides additional info from the registry or EXE file
      /// </summary>
      public static string GetLicenseInfo()
      {
         var licensingLibrary = CreateLicensingLibrary();
         licensingLibrary.CheckLicense();
         
         return licensingLibrary.AdditionalInfo;
      }

      /// <summary>
      /// Creates a licensing library
      /// </summary>
      private static LicensingLibrary CreateLicensingLibrary()
      {
         // Only the major version enters the product code, so builds with the same major number
         // produce the same code.
         var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

         // int.Parse throws if the TrialDays resource is not an integer.
         return new LicensingLibrary(
             string.Format(Resources.ProductCode, version.Major),            
            Resources.ProductName,
            Resources.WebSite,
            String.Empty,        // All files located in same directory 
            String.Empty
         )
         {
            TrialDays = int.Parse(Resources.TrialDays)
         };
      }
   }
}
