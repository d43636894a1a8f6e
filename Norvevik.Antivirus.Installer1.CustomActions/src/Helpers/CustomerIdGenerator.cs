/*
 * Keeps one customer id per device in the registry value CustomerId through RegistryService.
 * GetOrCreateCustomerId creates and stores a GUID when the value is missing or empty. Later calls
 * return the stored id until DeleteCustomerId removes it.
 */
namespace Norvevik.Antivirus.Installer1.CustomActions.Helpers;

using System;

/// <summary>
/// The device's customer id, a GUID made on first use and kept in the registry.
/// </summary>
internal class CustomerIdGenerator
{
    private const string CustomerIdRegistryValueName = "CustomerId";

    private readonly RegistryService registryService;

    public CustomerIdGenerator(RegistryService registryService)
    {
        this.registryService = registryService;
    }

    public bool HasExistingCustomerId()
    {
        return !string.IsNullOrEmpty(registryService.ReadValue(CustomerIdRegistryValueName));
    }

    public string GetOrCreateCustomerId()
    {
        var customerId = registryService.ReadValue(CustomerIdRegistryValueName);
        // An empty stored value counts as missing and is replaced.
        if (string.IsNullOrEmpty(customerId))
        {
            // Default GUID text form: 32 hex digits in 8-4-4-4-12 groups with hyphens.
            customerId = Guid.NewGuid().ToString();
            registryService.WriteValue(CustomerIdRegistryValueName, customerId);
        }

        return customerId;
    }

    public void DeleteCustomerId()
    {
        registryService.DeleteValue(CustomerIdRegistryValueName);
    }
}
