/*
 * Privacy states Approved, Updated and NotApproved, implicitly numbered 0 to 2.
 */
namespace DorraBex.enums
{
    enum PrivacyState
    {
        Approved,
        Updated,
        NotApproved
    }
}
