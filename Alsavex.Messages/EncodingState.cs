namespace Alsavex.Messages
{
    /// <summary>
    /// To simplify the customer experience, the encoding progress
    /// is not directly presented on a per step basis.
    /// 
    /// Instead, the <see cref="Events.IEncodingProgress"/> event
    /// is consolidating all previously finished steps with their
    /// corresponding weights or percentages as defined in
    /// <see cref="EncodingState"/>.
    /// </summary>
    public enum EncodingState
    {
        /// <summary>
        /// Could not determine encoding state value,
        /// this value should not occur at message publishing
        /// or handling.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// All tasks scheduled for this job have been queued.
        /// This will happen when the content acquisition has finished.
        /// </summary>
        Queued = 1,
        /// <summary>
        /// All encoding jobs have been processed. That means content
        /// pre processing, content acquisition and content publishing has
        /// not been finished yet!
        /// </summary>
        Processing = 2,
        /// <summary>
        /// This means all tasks for a given job have been executed
        /// successfully. This does not include content acquisition or
        /// publishing steps. Example: An error occurred during publishing.
        /// The final notification will have <see cref="EncodingState.Queued"/>
        /// as state with a <paramref name="progress"/> of less than 100. The 
        /// FTP error log should be generated with the exception information why the
        /// job could not have been published.
        /// </summary>
        Finished = 3,
    }
}
