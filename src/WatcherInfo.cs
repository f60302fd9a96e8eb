/// <summary>
/// Holds a watcher's user id and name, replaced together by Update, plus a comment flag that SetNG
/// turns on and nothing here turns off.
/// </summary>
public class WatcherInfo {
    public int userId { get; private set; }
    public string userName { get; private set; }

    public bool commentNG { get; private set; }

    public WatcherInfo(int userId, string userName) {
        this.userId = userId;
        this.userName = userName;
    }

    public void Update(int userId, string userName) {
        this.userId = userId;
        this.userName = userName;
    }

    public void SetNG() {
        this.commentNG = true;
    }

}
