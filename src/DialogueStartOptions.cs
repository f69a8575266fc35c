/*
 * Carries the settings for starting a dialogue: the speaker name, whether the customer queue
 * advances at the end, the customer, the panel host, and an optional flow that receives option
 * clicks. The two factories fill it in for a customer or for a plain named speaker.
 */
using UnityEngine;

/// <summary>
/// Параметры запуска диалога: имя в заголовке, контекст клиента и панель для показа.
/// </summary>
[System.Serializable]
public struct DialogueStartOptions
{
    [Tooltip("Имя персонажа в заголовке диалога.")]
    public string SpeakerName;

    [Tooltip("Если true — при конце диалога вызывается очередь покупателей дня (типичный клиент).")]
    public bool AdvanceCustomerOnEnd;
    public Customer CustomerContext;

    public DialoguePanelHost PanelHost;

    public IDialogueFlow DialogueFlow;

    public static DialogueStartOptions FromCustomer(Customer customer)
    {
        return FromCustomer(customer, null);
    }

    public static DialogueStartOptions FromCustomer(Customer customer, DialoguePanelHost panelHost)
    {
        // A null customer still yields options, with an empty name and AdvanceCustomerOnEnd still
        // true; a null PanelHost makes StartDialog use the runtime's default host.
        return new DialogueStartOptions
        {
            SpeakerName = customer != null ? customer.Name : string.Empty,
            AdvanceCustomerOnEnd = true,
            CustomerContext = customer,
            PanelHost = panelHost,
            DialogueFlow = null
        };
    }

    public static DialogueStartOptions Named(string speakerName, bool advanceCustomerOnEnd = false)
    {
        return new DialogueStartOptions
        {
            SpeakerName = speakerName ?? string.Empty,
            AdvanceCustomerOnEnd = advanceCustomerOnEnd,
            CustomerContext = null,
            PanelHost = null,
            DialogueFlow = null
        };
    }
}
