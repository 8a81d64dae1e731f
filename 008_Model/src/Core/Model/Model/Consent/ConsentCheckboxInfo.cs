/*
 * Plain data for one consent checkbox: HTML fragments, title, whether it is required, its check
 * state and its step position. IsChecked is nullable, so it can hold an unset value besides
 * checked and unchecked.
 */
namespace Model.Consent
{
    public class ConsentCheckboxInfo
    {
        public string Id { get; set; }
        public string HeaderHtml { get; set; }
        public string ContentHtml { get; set; }
        public string FooterHtml { get; set; }
        public bool IsRequired { get; set; }
        public bool? IsChecked { get; set; }
        public string Title { get; set; }
        public ConsentStepState StepState { get; set; }
        public int StepIndex { get; set; }
    }
}
