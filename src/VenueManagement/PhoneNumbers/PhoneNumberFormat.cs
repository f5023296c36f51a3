/*
 * Selects whether a phone number is in local or international form.
 */
namespace ZalbeLor.VenueManagement.PhoneNumbers
{
    public enum PhoneNumberFormat { 
        Local,
        International
    }
}
