/*
 * Plain data shapes for a document workflow. A workflow for one document type lists its states and
 * the transitions between them. Each transition pairs an initial and a final state setting with a
 * list of actions. Each state setting holds flags that turn off editing or conversion while a
 * document is in that state.
 */
namespace RalnoRa.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class DocumentStateSetting
    {
        public string State { get; set; }

        public bool DisableEdition { get; set; }

        public bool DisableConversion { get; set; }
    }

    public class DocumentStateTransition
    {
        public DocumentStateSetting InitialState { get; set; }

        public DocumentStateSetting FinalState { get; set; }

        public List<StateTransitionAction> Actions { get; set; }
    }

    /// <summary>
    /// Abstract, so actions exist only as subclasses; each names its action with a string.
    /// </summary>
    public abstract class StateTransitionAction
    {
        public string Action { get; set; }
    }

    public class DocumentWorkflow
    {
        public int DocumentTypeId { get; set; }

        public DocumentStateSetting InitialState { get; set; }

        public List<DocumentStateSetting> States { get; set; }

        public List<DocumentStateTransition> Transitions { get; set; }
    }
}
