namespace JaltaTo
{
    // Appelé sur le thread de la fenêtre quand le thread de téléchargement a fini
    public delegate void ThreadHasFinishDelegateHandler();
}
