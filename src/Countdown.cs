/*
 * Plays a countdown: Start chains one bouncing scale-in tween per entry, each showing that entry's
 * sprite and sound, then sets finished and hides the object; callers poll Done.
 */
using UnityEngine;

public class Countdown : MonoBehaviour {
    [System.Serializable]
    public class Count {
        public string sprite;
        public AudioClip sound;
    }

    private exSprite sprite;

    public Count[] sprites;
    private int n = 0;

    private bool finished;
    
	void Start () {
        n = 0;
        finished = false;
        sprite = GetComponent<exSprite>();

        GoTweenChain chain = new GoTweenChain();

        for (int i = 0; i < sprites.Length; i++) {
            // n is shared by every onStart callback and advances once per tween, so it depends on
            // the chain starting the tweens in order.
            chain.append(new GoTween(transform, 1f, new GoTweenConfig().setIsFrom().scale(0f).setEaseType(GoEaseType.BounceOut).onStart((_tween) => {
                if (sprite.atlas != null) {
                    sprite.SetSprite(sprite.atlas, sprite.atlas.GetIndexByName(sprites[n].sprite));
                }
                SoundManager.Instance.Play2DSound(sprites[n].sound);
                n++;
            })));
        }
        chain.setOnCompleteHandler((_tween) => {
            finished = true;
            // Skips deactivation if the component was destroyed before the chain ended.
            if (this != null) {
                gameObject.SetActive(false);
            }
        });
        chain.play();
	}
    
    public bool Done() {
        return finished;
    }
}
