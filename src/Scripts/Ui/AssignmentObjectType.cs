public enum AssignmentObjectType
{
}
